/*
 * Exposes the module's application-scoped settings as typed read-only properties, each falling
 * back to its attribute default when the configuration supplies no value.
 */
namespace Ralnovex.Agent.Modules.WiFi.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// The one shared instance is wrapped by Synchronized, so property reads from several
        /// threads go through a thread-safe settings wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default { get { return defaultInstance; } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeSimulatedData => ((bool)(this["IncludeSimulatedData"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan ConfigurationRequestInterval => ((global::System.TimeSpan)(this["ConfigurationRequestInterval"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("04:00:00")]
        public global::System.TimeSpan WiFiInformationSendInterval => ((global::System.TimeSpan)(this["WiFiInformationSendInterval"]));
    }
}
