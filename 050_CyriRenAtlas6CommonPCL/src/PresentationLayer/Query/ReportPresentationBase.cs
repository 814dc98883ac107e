/*
 * Shared base for report presentations: it holds the groups and style, and leaves each subclass to
 * say which columns it uses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
	[DataContract( Namespace = PCL.Constants.XML_NAMESPACE, IsReference = true )]
	public abstract class ReportPresentationBase : IPresentation
	{
		[DataMember]
		private List<ReportGroup> _groups = new List<ReportGroup>();
		[DataMember]
		private ReportStyle _reportStyle;

		public ReportStyle Style
		{
			// Created on first read, so Style is never null.
			get { return _reportStyle ?? (_reportStyle = new ReportStyle() ); }
			set { _reportStyle = value; }
		}

		public List<ReportGroup> Groups
		{
			get { return _groups; }
		}
		
		/// <summary>
		/// Implementations return the distinct columns the presentation uses.
		/// </summary>
		public abstract List<ReportColumn> GetAllColumns();
	}
}
