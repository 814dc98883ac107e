/*
 * Declares an internal settings class whose constructor and two settings event handlers have empty
 * bodies.
 */
namespace AtlasFormulas.Properties {
    
    internal sealed class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }
    }
}
