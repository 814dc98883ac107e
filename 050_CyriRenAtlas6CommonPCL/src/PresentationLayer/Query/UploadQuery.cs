/*
 * Describes an upload as a list of templates plus a title, query type, instructions and metadata.
 * Validation, success and failure methods and the return field key are read from and written to
 * the first template only. The return field insert location is kept on the query itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public class UploadQuery : IQuery
	{
		/// <summary>
		/// Readonly with no setter; templates are added to this list in place.
		/// </summary>
		[DataMember]
		private readonly List<UploadTemplate> _uploadTemplates = new List<UploadTemplate>();

		public List<UploadTemplate> UploadTemplates
		{
			get { return _uploadTemplates; }
		}

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public QueryType QueryType { get; set; }

		[DataMember]
		public string Instructions { get; set; }

		public bool IsDisableValidation
		{
			get
			{
				// First() throws InvalidOperationException when there are no templates, as do all
				// the members that delegate to the first template.
				return UploadTemplates.First().IsDisableValidation;
			}
		}

		public string SuccessMethodName
		{
			get { return UploadTemplates.First().SuccessMethodName; }
			set { UploadTemplates.First().SuccessMethodName = value; }
		}

		public string FailureMethodName
		{
			get { return UploadTemplates.First().FailureMethodName; }
			set { UploadTemplates.First().FailureMethodName = value; }
		}

		public string ReturnFieldKey
		{
			get { return UploadTemplates.First().ReturnFieldKey; }
			set { UploadTemplates.First().ReturnFieldKey = value; }
		}

		/// <summary>
		/// Stored on the query, not on a template, unlike ReturnFieldKey.
		/// </summary>
		[DataMember]
		public string ReturnFieldInsertLocation { get; set; }

		public bool HasReturnField
		{
			// True only when the first template has a return field key and an insert location is
			// set, so either one missing means no return field.
			get { return !string.IsNullOrEmpty( ReturnFieldKey ) && !string.IsNullOrEmpty( ReturnFieldInsertLocation ); }
		}

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>
        /// The meta data.
        /// </value>
		[DataMember]
		public MetaData MetaData { get; set; }
	}
}
