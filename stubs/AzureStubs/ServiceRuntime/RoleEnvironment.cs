// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironment of the Windows Azure SDK, which
// can't be had here. The role host (stubs/RoleHost) loads the service configuration (.cscfg) file,
// whose settings it then serves; a change of that file on disk raises Changed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// The settings of the running role, from the service configuration file that Load read.
    /// </summary>
    public static class RoleEnvironment
    {
        private static readonly XNamespace ServiceConfiguration = "http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration";
        private static readonly object Sync = new object();
        private static Dictionary<string, string> _settings = new Dictionary<string, string>();
        private static FileSystemWatcher _watcher;

        /// <summary>
        /// Raised after the configuration file changed, with one change per setting whose value
        /// changed.
        /// </summary>
        public static event EventHandler<RoleEnvironmentChangedEventArgs> Changed;

        /// <summary>
        /// Reads the settings of the role roleName from the configuration file and watches it.
        /// </summary>
        public static void Load(string configurationPath, string roleName)
        {
            string path = Path.GetFullPath(configurationPath);
            lock (Sync)
            {
                _settings = ReadSettings(path, roleName);
                if (_watcher != null)
                    _watcher.Dispose();
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
                _watcher.Changed += (sender, e) => Reload(sender, path, roleName);
                _watcher.Created += (sender, e) => Reload(sender, path, roleName);
                _watcher.Renamed += (sender, e) => Reload(sender, path, roleName);
                _watcher.EnableRaisingEvents = true;
            }
        }

        public static string GetConfigurationSettingValue(string configurationSettingName)
        {
            lock (Sync)
            {
                string value;
                if (!_settings.TryGetValue(configurationSettingName, out value))
                    throw new KeyNotFoundException("Unknown configuration setting: " + configurationSettingName);
                return value;
            }
        }

        /// <summary>
        /// Ends the host; the role is started again by starting the host again.
        /// </summary>
        public static void RequestRecycle()
        {
            Trace.WriteLine("Recycle requested", "Information");
            Environment.Exit(0);
        }

        private static void Reload(object watcher, string path, string roleName)
        {
            List<RoleEnvironmentChange> changes;
            lock (Sync)
            {
                if (watcher != _watcher)
                    return;
                Dictionary<string, string> settings;
                try
                {
                    settings = ReadSettings(path, roleName);
                }
                catch (Exception e) when (e is IOException || e is XmlException)
                {
                    // The file is still being written; its next event reads it again.
                    return;
                }
                changes = settings
                    .Where(s => !_settings.ContainsKey(s.Key) || _settings[s.Key] != s.Value)
                    .Select(s => (RoleEnvironmentChange)new RoleEnvironmentConfigurationSettingChange(s.Key))
                    .ToList();
                _settings = settings;
            }
            if (changes.Count > 0 && Changed != null)
                Changed(null, new RoleEnvironmentChangedEventArgs(changes.AsReadOnly()));
        }

        private static Dictionary<string, string> ReadSettings(string path, string roleName)
        {
            return XDocument.Load(path).Root
                .Elements(ServiceConfiguration + "Role")
                .Where(r => (string)r.Attribute("name") == roleName)
                .Elements(ServiceConfiguration + "ConfigurationSettings")
                .Elements(ServiceConfiguration + "Setting")
                .ToDictionary(s => (string)s.Attribute("name"), s => (string)s.Attribute("value"));
        }
    }
}
