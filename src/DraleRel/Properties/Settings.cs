using System.Configuration;

namespace DraleRel.Properties {

    internal sealed partial class Settings {

        public Settings() {
            SettingsLoaded += ReadExeConfigValues;
        }

        /// <summary>
        /// Mono reads a per-user setting only from user.config or its default attribute, so a
        /// setting still at that default is taken from the exe's config file, as on Windows.
        /// </summary>
        private void ReadExeConfigValues(object sender, SettingsLoadedEventArgs e) {
            if (ConfigurationManager.GetSection("userSettings/DraleRel.Properties.Settings") is not ClientSettingsSection section) return;
            foreach (SettingElement element in section.Settings) {
                if (PropertyValues[element.Name] is { } value && Equals(value.SerializedValue, value.Property.DefaultValue)) {
                    value.SerializedValue = element.Value.ValueXml.InnerText;
                    value.Deserialized = false;
                }
            }
        }

        /// <summary>
        /// Mono's settings provider writes a setting that was never read as empty, so every
        /// setting is read once before the save.
        /// </summary>
        public override void Save() {
            foreach (SettingsProperty property in Properties) {
                _ = this[property.Name];
            }
            base.Save();
        }
    }
}
