using System;
using System.Windows;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.ComponentModel;
namespace DevComponents.WpfEditors.Themes {
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class Office2007SilverSkin : System.Windows.ResourceDictionary,System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;
        public Office2007SilverSkin() {
            this.InitializeComponent();
        }
        [DebuggerNonUserCode()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/DevComponents.WpfEditors;component/themes/office2007silverskin.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [DebuggerNonUserCode()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
