/*
 * Exposes typed, read-only application settings through one shared synchronized instance. The only
 * setting read here is an integer pane width, which falls back to 350 when the configuration gives
 * no value.
 */
namespace CyriRen.Atlas40.UserControlsWPF.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        /// <summary>
        /// Synchronized wraps the new instance so that settings access is thread-safe, and Default
        /// hands out this one wrapper to every caller.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("350")]
        public int TaskPaneWidth
        {
            get
            {
                return ((int)(this["TaskPaneWidth"]));
            }
        }
    }
}
