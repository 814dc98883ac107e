/*
 * Pairs a server query with the columns to upload into it. Validation, success and failure
 * callbacks and the return field are stored as entries in the query's attribute dictionary rather
 * than as fields, so reads and writes go straight to Query.Attributes. Setters remove an entry
 * before adding it, and null or empty values leave no entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	/// <summary>
	/// ServerQuery is declared so the serializer can rebuild Query, which is declared only as
	/// IServerQuery.
	/// </summary>
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE , IsReference = true )]
	[KnownType( typeof(ServerQuery) )]
	public class UploadTemplate
	{
		[DataMember]
		private readonly List<UploadColumn> _columns = new List<UploadColumn>();

		public UploadTemplate( IServerQuery query )
		{
			Query = query;
		}

		[DataMember]
		public IServerQuery Query { get; set; }

		public List<UploadColumn> Columns
		{
			get { return _columns; }
		}

		public bool IsDisableValidation
		{
			get
			{
				// Reads false when Query is null, the key is absent, or the value does not parse
				// as a bool.
				bool isDisableValidation = false;

				string value;

				if (Query != null 
					&& Query.Attributes.TryGetValue( AtlasQueryAttributeName.DisableValidation, out value ))
				{
					bool.TryParse( value, out isDisableValidation );
				}

				return isDisableValidation;
			}

			// The two flags are coupled: true writes DisableValidation=True and
			// AtomicTransaction=False; false removes DisableValidation and writes
			// AtomicTransaction=True. Removing both first stops Add from throwing on an existing
			// key. With a null Query it does nothing.
			set
			{
				if( Query != null )
				{
					Query.Attributes.Remove( AtlasQueryAttributeName.DisableValidation );

					Query.Attributes.Remove( AtlasQueryAttributeName.AtomicTransaction );

					if( value )
					{
						Query.Attributes.Add( AtlasQueryAttributeName.DisableValidation, bool.TrueString );
						Query.Attributes.Add( AtlasQueryAttributeName.AtomicTransaction, bool.FalseString );
					}
					else
					{
						Query.Attributes.Add( AtlasQueryAttributeName.AtomicTransaction, bool.TrueString );
					}
				}
			}
		}

		public string SuccessMethodName
		{
			get
			{
				string value;

				// Unlike IsDisableValidation, this does not check Query for null, and a null Query
				// throws here and in the members below.
				Query.Attributes.TryGetValue( AtlasQueryAttributeName.SuccessMethodCall , out value );

				// An absent key reads as an empty string, not null.
				return value ?? string.Empty;
			}
			set
			{
				Query.Attributes.Remove( AtlasQueryAttributeName.SuccessMethodCall );

				// A null or empty value only removes the entry.
				if( !string.IsNullOrEmpty( value ) )
				{
					Query.Attributes[ AtlasQueryAttributeName.SuccessMethodCall ] = value;
				}
			}
		}

		public string FailureMethodName
		{
			get
			{
				string value;

				Query.Attributes.TryGetValue( AtlasQueryAttributeName.FailureMethodCall , out value );

				return value ?? string.Empty;
			}
			set
			{
				Query.Attributes.Remove( AtlasQueryAttributeName.FailureMethodCall );

				if( !string.IsNullOrEmpty( value ) )
				{
					Query.Attributes[ AtlasQueryAttributeName.FailureMethodCall ] = value;
				}
			}
		}

		public string ReturnFieldKey
		{
			get
			{
				string value;

				Query.Attributes.TryGetValue( AtlasQueryAttributeName.ReturnField, out value );

				return value ?? string.Empty;
			}
			set
			{
				Query.Attributes.Remove( AtlasQueryAttributeName.ReturnField );

				if( !string.IsNullOrEmpty( value ) )
				{
					Query.Attributes[ AtlasQueryAttributeName.ReturnField ] = value;
				}
			}
		}

		/// <summary>
		/// Removes the column.
		/// </summary>
		/// <param name="column">The column.</param>
		public void RemoveUploadColumn( UploadColumn column )
		{
			// Removes the first matching column, if any; a column not in the list is ignored.
			Columns.Remove( column );
		}

		public bool HasMultiColumn()
		{
			// True if any column has its MultiColumn attribute set; false for an empty list.
			return Columns.Any( column => column.MultiColumn );
		}

		public UploadColumn GetColumn( string fieldKey )
		{
			// Matches the field key exactly and case-sensitively; returns the first match, or null
			// when none matches.
			return Columns.FirstOrDefault( column => column.Field.Key.Equals( fieldKey ) );
		}
	}
}
