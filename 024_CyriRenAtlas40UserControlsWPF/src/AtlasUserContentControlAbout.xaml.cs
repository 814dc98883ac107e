using System.Reflection;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The About pane of the documentation host: the product name and version of this assembly.
    /// </summary>
    public partial class AtlasUserContentControlAbout : AtlasUserContentControlBase
    {
        public AtlasUserContentControlAbout(AtlasUserControlBase host)
        {
            _host = host;
            ContentType = AtlasContentControlType.About;

            InitializeComponent();

            Assembly assembly = typeof(AtlasUserContentControlAbout).Assembly;
            var product = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            txtProduct.Text = product != null ? product.Product : assembly.GetName().Name;
            txtVersion.Text = "Version " + assembly.GetName().Version;
        }
    }
}
