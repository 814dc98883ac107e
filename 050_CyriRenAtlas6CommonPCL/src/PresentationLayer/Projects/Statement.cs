/*
 * Defines the serializable base for statements that form a tree: each statement holds child
 * statements and an execution status. GetAllStatements walks that tree depth-first. ResetStatus
 * returns a statement to Ready with no messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
	[DataContract( Namespace=PCL.Constants.XML_NAMESPACE )]
	[KnownType( typeof (UploadStatement) )]
	[KnownType( typeof (ShowMessageStatement) )]
	[KnownType( typeof (RefreshStatement) )]
	[KnownType( typeof (SetTextStatement) )]
	public abstract class Statement
	{
		private List<Statement> _statements;
		private ExecutionStatus _status;

		[DataMember]
		public List<Statement> Statements
		{
			// Lazily created because deserialization skips initializers, so Statements is never
			// null for callers.
			get { return _statements ?? ( _statements = new List<Statement>() ); }
			set { _statements = value; }
		}

		public IEnumerable<Statement> GetAllStatements()
		{
			// The current statement comes first, so a parent always precedes its children in the
			// flattened list.
			List<Statement> itemsToReturn = new List<Statement>
													{
														this
													};

			itemsToReturn.AddRange( Statements.SelectMany( statement => statement.GetAllStatements() ).ToList() );

			return itemsToReturn;
		}

		[DataMember]
		public ExecutionStatus Status
		{
			// Created on first read so ResetStatus and callers can use Status without a null
			// check.
			get { return _status ?? ( _status = new ExecutionStatus() ); }
			set { _status = value; }
		}

		/// <summary>
		/// Resets only this statement; children keep their state unless each one is reset in turn.
		/// </summary>
		public void ResetStatus()
		{
			Status.State = ExecutionState.Ready;
			Status.ClearMessages();
		}
	}
}
