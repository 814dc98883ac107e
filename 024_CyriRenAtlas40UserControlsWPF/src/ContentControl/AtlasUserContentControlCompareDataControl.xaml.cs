using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Threading;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public partial class AtlasUserContentControlCompareDataControl : AtlasBaseRightWorkSpaceUserContentControl
    {
    }
}
