using System.Runtime.Serialization;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
	[ DataContract( Namespace=PCL.Constants.XML_NAMESPACE ) ]
	public class UploadStatement : Statement
	{
		/// <summary>
		/// Needed by callers that build the statement first and set UploadQuery later.
		/// </summary>
		public UploadStatement()
		{
		}

		public UploadStatement( UploadQuery uploadQuery )
		{
			UploadQuery = uploadQuery;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is split by column.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is split by column; otherwise, <c>false</c>.
		/// </value>
		public bool IsSplitByColumn
		{
			// Splitting is on whenever a split field key is set; SplitByValue is not checked.
			get { return !string.IsNullOrEmpty( SplitByColumnFieldKey ); }
		}

		/// <summary>
		/// Gets the name of the split by column field.
		/// </summary>
		/// <value>
		/// The name of the split by column field.
		/// </value>
		[DataMember]
		public string SplitByColumnFieldKey { get; set; }

		/// <summary>
		/// Gets the split by value.
		/// </summary>
		/// <value>
		/// The split by value.
		/// </value>
		[DataMember]
		public string SplitByValue { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public UploadQuery UploadQuery { get; set; }

		public override string ToString()
		{
			// Shows the title in quotes, e.g. Upload 'Invoices'; a null title leaves the quotes
			// empty.
			return string.Format( "Upload '{0}'", Title );
		}
	}

	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE )]
	public class ShowMessageStatement : Statement
	{
		[DataMember]
		public string Message { get; set; }
	}

	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE )]
	public class SetTextStatement : Statement
	{
		[DataMember]
		public string ControlName { get; set; }

		[DataMember]
		public string Text { get; set; }
	}

	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE )]
	public class RefreshStatement : Statement
	{
		[DataMember]
		public string ControlName { get; set; }
	}
}
