using System.Collections.Specialized;
using System.Configuration;

namespace LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Properties
{
    [SettingsProvider(typeof(AppConfigSettingsProvider))]
    internal sealed partial class Settings
    {
    }

    /// <summary>
    /// Reads the program's (application-scoped) settings from the applicationSettings section of the running
    /// application's .config through ConfigurationManager, the default value where a setting is absent. Mono's default
    /// provider opens "&lt;entry assembly&gt;.config" instead, so it misses the .config of a host that is not the entry
    /// assembly (a test run's, a service's app domain).
    /// </summary>
    internal sealed class AppConfigSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; } = "AuditaNETCore";

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var section = ConfigurationManager.GetSection("applicationSettings/" + context["GroupName"]) as ClientSettingsSection;
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property) { IsDirty = false };
                SettingElement element = section?.Settings.Get(property.Name);
                if (element != null && element.Value.ValueXml != null)
                {
                    value.SerializedValue = property.SerializeAs == SettingsSerializeAs.Xml ? element.Value.ValueXml.InnerXml : element.Value.ValueXml.InnerText;
                }
                values.Add(value);
            }
            return values;
        }

        /// <summary>Application-scoped settings are read-only: nothing is written.</summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
        }
    }
}
