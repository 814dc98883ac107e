using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Data source pane of the journal upload: the data source chosen is the journal header and
    /// its (first) child data source the journal lines.
    /// </summary>
    public class AtlasUserContentControlJournalHeaderDataSource : AtlasUserContentControlDataSource
    {
        /// <summary>
        /// The journal header and its lines were chosen.
        /// </summary>
        public delegate void JournalLoadDataSourceDelegate(string connectionName, DataSource header, DataSource lines);

        public event JournalLoadDataSourceDelegate LoadJournalDataSource;

        public AtlasUserContentControlJournalHeaderDataSource(AtlasUserControlBase host)
            : base(host)
        {
            LoadDataSource += (connectionName, header) =>
            {
                if (LoadJournalDataSource != null)
                {
                    DataSource lines = header.ChildDataSources.Values.FirstOrDefault();
                    LoadJournalDataSource(connectionName, header, lines);
                }
            };
        }
    }
}
