/*
 * Builds a cache query from a local table and reads a local table's entity and that entity's data.
 */
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn
{
	public interface ICacheFromLocalTable
	{
		ClientQuery CreateCacheQueryFromLocalTable();
		LocalTableData GetLocalTableData(string tableName, Entity entity);
		Entity GetLocalTableEntity(string tableName);
	}
}
