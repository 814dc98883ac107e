/*
 * Shows a saved query's properties in a 300 by 300 tool window that hosts
 * SavedQueryPropertiesControl. The query type picks the preview generator and whether EDT
 * drill-down editing is offered. The window closes once the control reports that its EDT settings
 * were updated.
 */
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class SavedQueryProperties : frmBase
    {
        public SavedQueryProperties(AtlasUserControlBase host, Query savedQuery, AtlasSavedQuery savedQueryInfo)
            : base(host)
        {
            Title = SavedQueryPropertiesControl.strTitle;
            this.WindowStyle = WindowStyle.ToolWindow;
            this.Width = 300;
            this.Height = 300;

            IQueryPropertiesPreview previewGenerator = null;
            bool allowEditEDT = false;
            // The five upload-template query types get the template preview with EDT editing off.
            // Every other type, reporting queries included, gets the reporting preview and may be
            // set as an EDT default drill-down.
            if (savedQuery.QueryType == QueryType.UploadExcelTemplate ||
                savedQuery.QueryType == QueryType.UploadOutlookTemplate ||
                savedQuery.QueryType == QueryType.UploadRTFTemplate ||
                savedQuery.QueryType == QueryType.UploadHtmlTemplate ||
                savedQuery.QueryType == QueryType.UploadWordTemplate)
            {
                previewGenerator = new UploadTemplatePropertiesPreview(host.Client);
            }
            else
            {
                previewGenerator = new ReportingQueryPropertiesPreview();
                allowEditEDT = true;
            }

            var content = new SavedQueryPropertiesControl(host.Client, host.UserSettings, allowEditEDT, previewGenerator);
            // The two-argument SetQuery fills the preview and EDT fields, and it also stores the
            // query that the control's OK handler later needs.
            content.SetQuery(savedQuery, savedQueryInfo);
            // The control raises this after OK has written the settings, so OK ends by closing
            // this window.
            content.EDTUserSettingsUpdated += EDTOKClicked;
            this.Content = content;
            Location();
        }

        private void EDTOKClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
