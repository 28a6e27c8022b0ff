namespace AlviRia.Sigma.Integrations.Revit2026.Properties
{
    /// <summary>
    /// The user settings of the add-in: the export configuration the user saved as default, and
    /// whether the "new version" window stays hidden at start.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultExportConfigurationXml
        {
            get => (string)this["DefaultExportConfigurationXml"];
            set => this["DefaultExportConfigurationXml"] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool HideVersionUpdateWindow
        {
            get => (bool)this["HideVersionUpdateWindow"];
            set => this["HideVersionUpdateWindow"] = value;
        }
    }
}
