/*
 * Keeps .NET application settings in an XML file named after the executable instead of the
 * standard configuration store. ApplyProvider attaches an instance to each settings object and
 * points every property at it; Initialize creates the file from the defaults of
 * Properties.Settings.Default when it is missing. Every read and write goes through GetXmlDoc,
 * which loads the whole file, and every write saves the whole document back. Settings are child
 * elements of the configuration root, named after the setting, and lookups match both that name
 * and the scope attribute.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MelreLor {
    /// <summary>
    /// Lower-cased by the callers, these names give the scope attribute text "user" and
    /// "application".
    /// </summary>
    public enum SettingScope { User, Application }

    public class PortableSettingsProvider : SettingsProvider, IApplicationSettingsProvider {
        /// <summary>
        /// Loads the settings file. If it is absent, builds one element per setting, each with
        /// type, roaming, default and scope attributes and the default as its value, then saves
        /// and returns it.
        /// Reads and writes match on scope, so every element needs it.
        /// </summary>
        private XDocument GetXmlDoc() {
            if (File.Exists(ApplicationSettingsFile)) {
                return XDocument.Load(ApplicationSettingsFile);
            }

            var settingsRoot = new XElement("configuration");

            // Defaults always come from Properties.Settings.Default, whichever settings object
            // caused the file to be created.
            foreach (var o in Properties.Settings.Default.Properties) {
                var setting = o as SettingsProperty;
                var xmlSetting = new XElement(setting.Name);

                var scopeAttr = new XAttribute("scope", (IsUserScoped(setting) ? SettingScope.User : SettingScope.Application).ToString().ToLower());
                xmlSetting.SetAttributeValue("type", setting.PropertyType);
                xmlSetting.SetAttributeValue("roaming", IsRoaming(setting));
                // Any default is written here as text, but the element's value takes it only when
                // it is a string; a non-string default leaves the element empty until something
                // writes it.
                xmlSetting.SetAttributeValue("default", setting.DefaultValue ?? "");
                xmlSetting.Add(scopeAttr);
                xmlSetting.Value = setting.DefaultValue as string ?? "";

                settingsRoot.Add(xmlSetting);
            }

            var doc = new XDocument(settingsRoot);

            doc.Save(ApplicationSettingsFile);

            return doc;
        }

        public string ApplicationSettingsFile {
            get {
                // The result is a bare relative path, so it resolves against the current
                // directory: a first argument "C:\Tools\App.exe" gives "App.config.xml" in
                // whatever directory the process runs in.
                var appName = ApplicationName ?? Environment.GetCommandLineArgs().First();
                return String.Format("{0}.config.xml", Path.GetFileNameWithoutExtension(appName));
            }
        }

        //
        // IApplication settings provider implementation
        // 

        public override string ApplicationName {
            get {
                return Environment.GetCommandLineArgs().First();
            }
            // Assignments are discarded; the name always comes from the command line.
            set { }
        }

        /// <summary>
        /// ApplyProvider looks the provider up by this exact string.
        /// </summary>
        public override string Name {
            get { return "PortableSettingsProvider"; }
        }
        /// <summary>
        /// The name and config arguments are ignored; the only effect is creating the file if it is
        /// absent.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config) {
            if (!File.Exists(ApplicationSettingsFile)) {
                GetXmlDoc();
            }
        }

        public static void ApplyProvider(params ApplicationSettingsBase[] settingsList) {
            foreach (var settingsBase in settingsList) {
                // Each settings object gets its own instance; adding a second provider with the
                // same name to the same collection throws, so call this once per object.
                settingsBase.Providers.Add(new PortableSettingsProvider());
                foreach (var o in settingsBase.Properties) {
                    var prop = o as SettingsProperty;
                    prop.Provider = settingsBase.Providers["PortableSettingsProvider"];
                }
            }
        }

        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property) {
            // No earlier versions are kept, and null reports that.
            return null;
        }

        /// <summary>
        /// Puts every setting in the file back to the default it was written with.
        /// </summary>
        public void Reset(SettingsContext context) {
            var doc = GetXmlDoc();

            foreach (var node in doc.Root.Elements())
                node.SetValue((string)node.Attribute("default") ?? "");

            doc.Save(ApplicationSettingsFile);
        }
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties) {
            var doc = GetXmlDoc();

            foreach (var o in properties) {
                XElement node = null;
                var prop = o as SettingsProperty;
                try {
                    // A name that is not valid in an XPath expression throws; the catch treats it
                    // like a missing element.
                    node = doc.XPathSelectElement(String.Format("configuration/{0}", prop.Name));
                } catch {
                    node = null;
                }
                // Only missing elements are added, with empty values; existing elements and their
                // values are left untouched.
                if (node == null) {
                    var scopeAttr = new XAttribute("scope", (IsUserScoped(prop) ? SettingScope.User : SettingScope.Application).ToString().ToLower());
                    node = new XElement(prop.Name);
                    node.SetAttributeValue("type", prop.PropertyType);
                    node.SetAttributeValue("roaming", IsRoaming(prop));
                    // When the property has no default, SetAttributeValue with null leaves the
                    // attribute off, and Reset then sets that element to empty text.
                    node.SetAttributeValue("default", prop.DefaultValue);
                    node.Add(scopeAttr);
                    doc.XPathSelectElement("configuration").Add(node);
                }
            }

            doc.Save(ApplicationSettingsFile);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
            SettingsPropertyCollection collection) {
            var doc = GetXmlDoc();
            var settings = new SettingsPropertyValueCollection();

            foreach (var obj in collection) {
                var prop = (SettingsProperty)obj;
                if (prop == null)
                    continue;

                var setting = new SettingsPropertyValue(prop);
                setting.IsDirty = false;

                // use default value first
                setting.SerializedValue = prop.DefaultValue;

                try {
                    string user = context["CurrentUser"] as string;
                    string host = context["MachineName"] as string;

                    // Skip user scoped settings for another user
                    if (host != user && IsUserScoped(prop))
                        continue;

                    var scope = IsUserScoped(prop) ? SettingScope.User : SettingScope.Application;
                    var xmlValue = getXmlValue(doc, scope.ToString().ToLower(), prop);

                    if (xmlValue == null)
                        throw new SettingsPropertyNotFoundException();

                    setting.SerializedValue = xmlValue;
                    setting.IsDirty = false;

                    settings.Add(setting);
                } catch (System.Exception e) {
                    settings.Add(setting);
                }
            }

            return settings;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection) {
            var doc = GetXmlDoc();

            foreach (var s in collection) {
                var value = s as SettingsPropertyValue;
                // Only changed values are written, so a save that follows Reset (Mono's
                // ApplicationSettingsBase.Reset saves) keeps the defaults it put back.
                if (!value.IsDirty)
                    continue;

                var user = context["CurrentUser"] as string;
                var host = context["MachineName"] as string;
                var prop = value.Property;

                // Skip user scoped settings for another user
                if (host != user && IsUserScoped(prop))
                    continue;

                var scope = IsUserScoped(prop) ? SettingScope.User : SettingScope.Application;

                // A setting with no element of the matching scope makes setXmlValue throw, which
                // leaves this method before Save, so none of the batch is written.
                setXmlValue(doc, scope.ToString().ToLower(), value);
                value.IsDirty = false;
            }

            doc.Save(ApplicationSettingsFile);
        }

        //
        // Helpers
        //

        private object getXmlValue(XDocument xmlDoc, string scope, SettingsProperty prop) {
            try {
                // The element must carry a scope attribute equal to the given text; an element
                // written without it is not found.
                var node = xmlDoc.XPathSelectElement(String.Format("configuration/{0}[@scope=\"{1}\"]", prop.Name, scope));
                return node == null ? null : node.Value;
            } catch {
                return null;
            }
        }

        private void setXmlValue(XDocument xmlDoc, string scope, SettingsPropertyValue value) {
            var node = xmlDoc.XPathSelectElement(String.Format("configuration/{0}[@scope=\"{1}\"]", value.Property.Name, scope));

            if (node == null)
                throw new SettingsPropertyNotFoundException();

            // A null serialized value is stored as empty text.
            var newValue = value.SerializedValue != null ? value.SerializedValue.ToString() : "";
            node.SetValue(newValue);
        }

        private bool IsUserScoped(SettingsProperty prop) {
            // Anything without the user-scope attribute counts as application scoped.
            return prop.Attributes[typeof(UserScopedSettingAttribute)] != null;
        }

        private bool IsRoaming(SettingsProperty prop) {
            // Only written into the roaming attribute; reads and writes ignore it.
            return prop.Attributes.Contains(typeof(SettingsManageabilityAttribute));
        }
    }
}
