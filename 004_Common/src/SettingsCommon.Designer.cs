namespace Common
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class SettingsCommon : global::System.Configuration.ApplicationSettingsBase {
        
        private static SettingsCommon defaultInstance = ((SettingsCommon)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SettingsCommon())));
        
        public static SettingsCommon Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserSettingsFile {
            get {
                return ((string)(this["UserSettingsFile"]));
            }
            set {
                this["UserSettingsFile"] = value;
            }
        }
    }
}
