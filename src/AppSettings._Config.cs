/*
 * Exposes configuration values as static string properties. Each getter reads
 * ConfigurationManager.AppSettings again on every access, so nothing is cached. A key that is
 * missing from the config gives null rather than an exception.
 */
using System.Configuration;

// the site's settings, each read from the appSettings entry of the same name in web.config / app.config
namespace _m.AppSettings
{
    public class _Config
    {
        public static string Constr1 { get { return ConfigurationManager.AppSettings["Constr1"]; } }
        public static string CacheFolder { get { return ConfigurationManager.AppSettings["CacheFolder"]; } }
        public static string EmailAddressForCopyMail { get { return ConfigurationManager.AppSettings["EmailAddressForCopyMail"]; } }
        public static string isbeta { get { return ConfigurationManager.AppSettings["isbeta"]; } }
        public static string SysEmailHost { get { return ConfigurationManager.AppSettings["SysEmailHost"]; } }
        /// <summary>
        /// Every value comes back as a raw string. Numbers and flags such as this port or the SSL
        /// switch are parsed by callers, so a value that does not parse fails at the caller, not
        /// here.
        /// </summary>
        public static string SysEmailPort { get { return ConfigurationManager.AppSettings["SysEmailPort"]; } }
        public static string SysEmailEnableSSL { get { return ConfigurationManager.AppSettings["SysEmailEnableSSL"]; } }
        public static string SysEmailUser { get { return ConfigurationManager.AppSettings["SysEmailUser"]; } }
        public static string SysEmailPassword { get { return ConfigurationManager.AppSettings["SysEmailPassword"]; } }
        public static string AppVersion { get { return ConfigurationManager.AppSettings["AppVersion"]; } }
        public static string LastUpdatedOn { get { return ConfigurationManager.AppSettings["LastUpdatedOn"]; } }
    }
}
