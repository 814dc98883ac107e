using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.AtlasType;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class UploadColumn
	{
		/// <summary>
		/// The attributes.
		/// </summary>
		[DataMember]
		protected Dictionary<ColumnAttributes, string> _attributes = new Dictionary<ColumnAttributes, string>();

		[DataMember]
		private string _icon = string.Empty;

		private string _uploadValue;

		[DataMember]
		private AtlasSnippet _calculationQuerySnippet;

		/// <summary>
		/// The order argument is not used. The icon starts out as the field's type.
		/// </summary>
		public UploadColumn( FieldOutputField field, int order )
		{
			_icon = field.Type;

			Field = field;
			ColumnType = ColumnType.AXField;
		}

		/// <summary>
		/// Gets the field.
		/// </summary>
		/// <value>
		/// The field.
		/// </value>
		[DataMember]
		public FieldOutputField Field { get; set; }

		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		/// <value>
		/// The icon.
		/// </value>
		public string Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		/// <summary>
		/// The upload value.
		/// </summary>
		[DataMember]
		public string UploadValue
		{
			get { return _uploadValue; }
			set { _uploadValue = value; }
		}

		[DataMember]
		public ColumnType ColumnType { get; set; }

		/// <summary>
		/// The calculation.
		/// </summary>
		[DataMember]
		public ClientQuery CalculationQuery { get; set; }

		/// <summary>
		/// Gets or sets the calculation query snippet.
		/// </summary>
		/// <value>
		/// The calculation query snippet.
		/// </value>
		public AtlasSnippet CalculationQuerySnippet
		{
			get
			{
				// Converts a legacy CalculationQuery into a snippet the first time it is read and
				// clears the old member, so only the snippet is kept and serialized from then on.
				if( _calculationQuerySnippet == null
					&& CalculationQuery != null )
				{
					_calculationQuerySnippet = AtlasSnippet.Create( CalculationQuery );
					CalculationQuery = null;
				}

				return _calculationQuerySnippet;
			}
			set { _calculationQuerySnippet = value; }
		}

		public ClientQuery GetCalculationQuery()
		{
			ClientQuery clientQuery = null;

			if( CalculationQuerySnippet != null )
			{
				// Returns the first ClientQuery in the snippet, or null when there is no snippet
				// or the snippet holds none.
				clientQuery = CalculationQuerySnippet.Queries.OfType<ClientQuery>().FirstOrDefault();
			}

			return clientQuery;
		}

		public Dictionary<ColumnAttributes, string> Attributes
		{
			get { return _attributes; }
			set { _attributes = value; }
		}

		public string FieldKey
		{
			get { return Field.Key; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [incremental].
		/// </summary>
		/// <value>
		/// <c>true</c> if [incremental]; otherwise, <c>false</c>.
		/// </value>
		public bool Incremental
		{
			get
			{
				string value;

				bool isIncremental = false;

				// Boolean attributes are stored only when true; the setters remove the key for
				// false, so a missing key reads as false. Parse throws on a value that is not
				// "True" or "False".
				if( Attributes.TryGetValue( ColumnAttributes.Incremental, out value ) )
				{
					isIncremental = bool.Parse( value );
				}

				return isIncremental;
			}

			set
			{
				Attributes.Remove( ColumnAttributes.Incremental );

				if( value )
				{
					Attributes[ ColumnAttributes.Incremental ] = bool.TrueString;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this is mandatory.
		/// </summary>
		/// <value>
		/// <c>true</c> if mandatory; otherwise, <c>false</c>.
		/// </value>
		public bool IsMandatory
		{
			get
			{
				bool isMandatory = false;

				string value;

				if( Attributes.TryGetValue( ColumnAttributes.Mandatory, out value ) )
				{
					// TryParse leaves the result false for unreadable text instead of throwing,
					// unlike Incremental.
					bool.TryParse( value, out isMandatory );
				}

				return isMandatory;
			}

			set
			{
				Attributes.Remove( ColumnAttributes.Mandatory );

				if( value )
				{
					Attributes[ ColumnAttributes.Mandatory ] = bool.TrueString;
				}
			}
		}

		/// <summary>
		/// Gets or sets the instructions.
		/// </summary>
		/// <value>
		/// The instructions.
		/// </value>
		public string Instructions
		{
			get
			{
				string instructions;

				Attributes.TryGetValue( ColumnAttributes.Instructions, out instructions );

				return instructions ?? string.Empty;
			}

			// Stores null or empty values as they are; the getter turns null into "".
			set { Attributes[ ColumnAttributes.Instructions ] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [skip zero].
		/// </summary>
		/// <value>
		///   <c>true</c> if [skip zero]; otherwise, <c>false</c>.
		/// </value>
		public bool IsSkipZero
		{
			get
			{
				bool isSkipZero = false;

				string value;

				if (Attributes.TryGetValue(ColumnAttributes.SkipZero, out value))
				{
					bool.TryParse(value, out isSkipZero);
				}

				return isSkipZero;
			}

			set
			{
				Attributes.Remove(ColumnAttributes.SkipZero);

				if (value)
				{
					Attributes[ ColumnAttributes.SkipZero ] = bool.TrueString;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this is number sequence.
		/// </summary>
		/// <value>
		/// <c>true</c> if number sequence; otherwise, <c>false</c>.
		/// </value>
		public bool IsNumberSequence
		{
			// Parse throws if the attribute holds text that is not a boolean.
			get { return Field.Attributes.ContainsKey( "NumberSequence" ) && bool.Parse( Field.Attributes[ "NumberSequence" ] ); }
		}

		public NumberSequenceCondition NumberSequenceCondition
		{
			get { return Field.NumSeqCondition; }
		}

		/// <summary>
		/// Sets the number sequence.
		/// </summary>
		/// <param name="condition">The condition.</param>
		/// <param name="sequenceCode">The sequence code.</param>
		public void SetNumberSequence( NumberSequenceCondition condition, string sequenceCode )
		{
			// Marks the field as a number sequence and stores the sequence code as the field's
			// value.
			Field.Attributes[ "NumberSequence" ] = bool.TrueString;
			Field.NumSeqCondition = condition;
			Field.Value = sequenceCode;
		}

		public bool HasParentFieldName
		{
			get { return !string.IsNullOrEmpty( ParentFieldName ); }
		}

		public string ParentFieldName
		{
			get
			{
				string value;

				Field.Attributes.TryGetValue( "DefaultValueFromParent", out value );

				return value;
			}

			// Writes null as a value instead of removing the key; HasParentFieldName still reports
			// false for it.
			set { Field.Attributes[ "DefaultValueFromParent" ] = value; }
		}

		public bool HasChildFieldKey
		{
			get { return !string.IsNullOrEmpty( ChildFieldKey ); }
		}

		public string ChildFieldKey
		{
			get
			{
				string value;

				Field.Attributes.TryGetValue( "DefaultValueFromChild", out value );

				return value;
			}

			set { Field.Attributes[ "DefaultValueFromChild" ] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the method to be called - when the column has a method defined.
		/// </summary>
		/// <value>
		/// The name of the method.
		/// </value>
		public string MethodName
		{
			get
			{
				string value;

				Field.Attributes.TryGetValue( "MethodName", out value );

				return value;
			}

			set
			{
				Field.Attributes.Remove( "MethodName" );

				// A null or empty method name removes the attribute instead of storing it.
				if( !string.IsNullOrEmpty( value ) )
				{
					Field.Attributes[ "MethodName" ] = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this is visible.
		/// </summary>
		/// <value>
		/// <c>true</c> if visible; otherwise, <c>false</c>.
		/// </value>
		public bool IsVisible
		{
			get
			{
				// Inverted storage: visible is the default, so only false is written and a missing
				// key reads as true.
				bool value = true;
				string strValue;

				if( Field.Attributes.TryGetValue( "Visible", out strValue ) )
				{
					value = bool.Parse( strValue );
				}

				return value;
			}

			set
			{
				Field.Attributes.Remove( "Visible" );

				if( !value )
				{
					Field.Attributes[ "Visible" ] = false.ToString();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this is unique.
		/// </summary>
		/// <value>
		/// <c>true</c> if unique; otherwise, <c>false</c>.
		/// </value>
		public bool IsUnique
		{
			get
			{
				bool value = false;
				string strValue;

				if( Field.Attributes.TryGetValue( "UniqueField", out strValue ) )
				{
					value = bool.Parse( strValue );
				}

				return value;
			}
			set
			{
				Field.Attributes.Remove( "UniqueField" );

				if( value )
				{
					Field.Attributes[ "UniqueField" ] = true.ToString();
				}
			}
		}

		public bool IsCalculation
		{
			get { return ColumnType == ColumnType.CalculatedField; }
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", FieldKey, UploadValue);
		}

		[DataMember]
		public MetaData MetaData { get; set; }

		public MultiColumnPeriod Period
		{
			get 
			{
				MultiColumnPeriod period = MultiColumnPeriod.Day;

				string value;

				if( Attributes.TryGetValue( ColumnAttributes.Period, out value ) )
				{
					// Defaults to Day when unset. Enum.Parse throws on text that is not a member
					// name.
					period = (MultiColumnPeriod) Enum.Parse( typeof(MultiColumnPeriod), value );
				}

				return period;
			}
			set { Attributes[ ColumnAttributes.Period ] = value.ToString(); }
		}

		public int PeriodCount
		{
			get
			{
				string value;

				int count = 0;

				if( Attributes.TryGetValue( ColumnAttributes.PeriodCount, out value ) )
				{
					// Unreadable text leaves the count at 0.
					int.TryParse( value, out count );
				}

				return count;
			}
			set { Attributes[ ColumnAttributes.PeriodCount ] = value.ToString(); }
		}

		public string StartDateFieldKey
		{
			get
			{
				string value;

				Attributes.TryGetValue( ColumnAttributes.StartDateFieldKey, out value );

				return value;
			}
			set 
			{
				Attributes.Remove( ColumnAttributes.StartDateFieldKey );

				if( !string.IsNullOrEmpty( value ) )
				{
					Attributes[ ColumnAttributes.StartDateFieldKey ] = value;			
				}
				
			}
		}

		public bool MultiColumn
		{
			get
			{
				string value;

				bool multiColumn = false;

				if( Attributes.TryGetValue( ColumnAttributes.MultiColumn, out value ) )
				{
					multiColumn = bool.Parse( value );
				}

				return multiColumn;
			}
			set
			{
				Attributes.Remove( ColumnAttributes.MultiColumn );

				if( value )
				{
					Attributes[ ColumnAttributes.MultiColumn ] = bool.TrueString;
				}
			}
		}

		/// <summary>
		/// True once any value has been written, even when MultiColumn is false.
		/// </summary>
		public bool IsNumColumnsSet
		{
			get { return Attributes.ContainsKey( ColumnAttributes.NumColumns ); }
		}

		public int NumColumns
		{
			get 
			{
				// A stored count counts only while MultiColumn is true; otherwise this is always
				// 1, e.g. a count of "3" with MultiColumn false reads as 1.
				int numColumns = 1;

				if( MultiColumn )
				{
					if( Attributes.ContainsKey( ColumnAttributes.NumColumns ) )
					{
						numColumns = int.Parse( Attributes[ ColumnAttributes.NumColumns ] );
					}
					else
					{
						numColumns = 1;
					}
				}
				
				return numColumns;
			}
			set 
			{
				Attributes[ ColumnAttributes.NumColumns ] = value.ToString();
			}
		}

		public void SetMultiColumns( int numColumns )
		{
			// Sets the flag first so NumColumns returns the new count straight away.
			MultiColumn = true;

			Attributes.Remove( ColumnAttributes.NumColumns );

			NumColumns = numColumns;
		}
	}
}
