/*
 * Holds a batch of statements (a title, instructions and metadata) that is serialized as a data
 * contract and can be flattened into every statement it contains.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE )]
	public class BatchTask : IQuery
	{
		private List<Statement> _statements = new List<Statement>();


		[DataMember]
		public string Instructions { get; set; }

		[DataMember]
		public MetaData MetaData { get; set; }

		[DataMember]
		public List<Statement> Statements
		{
			// The serializer does not run field initializers, so a deserialized batch with no
			// statements could leave the field null; the getter recreates an empty list in that
			// case.
			get { return _statements ?? ( _statements = new List<Statement>() ); }
			set { _statements = value; }
		}

		public IEnumerable<Statement> GetAllStatements()
		{
			// Each top-level statement returns itself followed by its descendants, so for roots A
			// (child B, grandchild C) and D the result is A, B, C, D.
			return Statements.SelectMany( statement => statement.GetAllStatements() ).ToList();
		}

		[DataMember]
		public string Title { get; set; }
	}
}
