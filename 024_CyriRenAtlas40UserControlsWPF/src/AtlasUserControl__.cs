/*
 * A partial control built on AtlasUserControlBaseDesign. It passes the AIState to the base
 * constructor, builds its XAML-defined elements, and then makes MainGrid the control's Content.
 */
namespace CyriRen.Atlas40.UserControlsWPF
{
    using Infragistics.Windows.DataPresenter;

    using CyriRen.Atlas40.AtlasCommon.Type;
    using System.Windows;
    using CyriRen.Atlas40.AtlasCommon;

    using CyriRen.Atlas40.UserControlsWPF.ContentControl;


    using CyriRen.Atlas40.AtlasCommon.AxType;

    using CyriRen.Atlas40.AtlasCommonClient;

    using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using System.Data.SqlClient;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AtlasUserControlBaseDesignModel.xaml
    /// </summary>
    public partial class AtlasUserControl__ : AtlasUserControlBaseDesign
    {
        public AtlasUserControl__(AIState aiState) : base(aiState)
        {
            // MainGrid exists only after InitializeComponent has run, so it can be assigned as
            // Content only after this call.
            InitializeComponent();
            this.Content = this.MainGrid;
        }
    }
}
