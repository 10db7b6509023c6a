using System.Collections.Specialized;
using System.Configuration;

namespace ApplicationSettingsManager
{
    /// <summary>
    /// Gives access to the application configuration.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// The appSettings section of the application configuration.
        /// </summary>
        public NameValueCollection AppSettings
        {
            get { return ConfigurationManager.AppSettings; }
        }
    }
}
