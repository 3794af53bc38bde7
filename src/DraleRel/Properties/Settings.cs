using System.ComponentModel;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace DraleRel.Properties {

    internal sealed partial class Settings {

        public Settings() {
            SettingsLoaded += ReadExeConfigValues;
        }

        /// <summary>
        /// The per-user file the settings are saved to and read back from, one for each copy of the
        /// program: ~/.local/share/DraleRel/(hash of the exe's config path)/user.config.
        /// </summary>
        private static readonly string UserConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraleRel",
            string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)).Select(x => x.ToString("x2"))), "user.config");

        /// <summary>
        /// Mono reads a per-user setting only from user.config or its default attribute, so a
        /// setting still at that default is taken from the exe's config file, as on Windows; then
        /// what the program saved to UserConfigPath wins over both.
        /// </summary>
        private void ReadExeConfigValues(object sender, SettingsLoadedEventArgs e) {
            if (ConfigurationManager.GetSection("userSettings/DraleRel.Properties.Settings") is ClientSettingsSection section) {
                foreach (SettingElement element in section.Settings) {
                    if (PropertyValues[element.Name] is { } value && Equals(value.SerializedValue, value.Property.DefaultValue)) {
                        value.SerializedValue = element.Value.ValueXml.InnerText;
                        value.Deserialized = false;
                    }
                }
            }
            if (!File.Exists(UserConfigPath)) return;
            foreach (var element in XDocument.Load(UserConfigPath).Descendants("setting")) {
                if (PropertyValues[(string)element.Attribute("name")] is { } value) {
                    value.SerializedValue = (string)element.Element("value");
                    value.Deserialized = false;
                }
            }
        }

        /// <summary>
        /// Mono's settings provider leaves out every setting that the exe's config file names, and
        /// writes one still at its default as empty, so every setting is written here with the
        /// value it has now.
        /// </summary>
        public override void Save() {
            var settings = new XElement(GetType().FullName, Properties.Cast<SettingsProperty>().Select(property =>
                new XElement("setting", new XAttribute("name", property.Name), new XAttribute("serializeAs", "String"),
                    new XElement("value", TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(this[property.Name])))));
            Directory.CreateDirectory(Path.GetDirectoryName(UserConfigPath));
            new XDocument(new XElement("configuration", new XElement("userSettings", settings))).Save(UserConfigPath);
        }
    }
}
