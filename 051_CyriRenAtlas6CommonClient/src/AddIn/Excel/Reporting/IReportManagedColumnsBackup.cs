/*
 * Backs up the managed columns of a list object under the previous query and restores them onto
 * list objects for the new query.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportManagedColumnsBackup
	{
		void Backup(ClientQuery previousQuery, IReportListObject listObject);
		void Restore(ClientQuery query, List<IReportListObject> listObjects);
	}
}
