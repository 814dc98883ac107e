/*
 * Backs up state for a list object and later restores it.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
	public interface IReportNamedRangeBackup
	{
		void Backup(IReportListObject listObject);
		void Restore(IReportListObject listObject);
	}
}
