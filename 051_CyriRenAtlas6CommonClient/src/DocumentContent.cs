/*
 * A data holder pairing a ClientQuery with a document name, location and select address; it has no
 * behavior and does no validation.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Contracts.Contract;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;

namespace CyriRen.Atlas6.CommonClient
{
	public class DocumentContent
	{
		public string Name { get; set; }

		public string Location { get; set; }

		public string SelectAddress { get; set; }

		public ClientQuery Query { get; set; }
	}
}
