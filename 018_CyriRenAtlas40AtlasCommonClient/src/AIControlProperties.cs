/*
 * Holds a control's name, the payload that the publisher, the listener and their delegates pass
 * around.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class AIControlProperties
    {
        string _controlName;

        public string ControlName
        {
            get { return _controlName; }
            set {_controlName = value;}
        }
    }
}
