/*
 * Global settings for the whole run, read once from assembly attributes that carry other meanings
 * here. Description becomes the product, Title the short name, Company the organization,
 * Configuration REMOTE_ROOT, Trademark the main color, DefaultAlias the contact number and
 * InformationalVersion the font name. Init must run before the logger, FontHelper or the installer
 * read any of these. It also derives the run's timestamp, the package name and MSI_PATH, which is
 * both the temp working folder and the log folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace winBundle.Core
{
    public static class SharedData
    {
        private static readonly ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim();
        public static string PRODUCT { get; set; }
        public static string PRODUCT_SHORTNAME { get; set; }
        public static string VERSION { get; set; }
        public static string ORGANIZATION { get; set; }
        public static string REMOTE_ROOT { get; set; }
        public static string MAIN_COLOR { get; set; }
        public static string CONTACT_NUMBER { get; set; }
        public static string FONT { get; set; }
		
        public static string PACKAGE_NAME { get; set; }
        public static string START_TIMESTAMP { get; set; }
        public static string MSI_PATH { get; set; }
        public static string BACKUP_PATH { get; set; }


        public static void Init()
        {
            var assembly = Assembly.GetExecutingAssembly();

            SharedData.PRODUCT = GetAttributeValue<AssemblyDescriptionAttribute>(assembly, x => x.Description);
            SharedData.PRODUCT_SHORTNAME = GetAttributeValue<AssemblyTitleAttribute>(assembly, x => x.Title);
            SharedData.VERSION = assembly.GetName().Version.ToString();
            SharedData.ORGANIZATION = GetAttributeValue<AssemblyCompanyAttribute>(assembly, x => x.Company);
            SharedData.REMOTE_ROOT = GetAttributeValue<AssemblyConfigurationAttribute>(assembly, x => x.Configuration);
            SharedData.MAIN_COLOR = GetAttributeValue<AssemblyTrademarkAttribute>(assembly, x => x.Trademark);
            SharedData.CONTACT_NUMBER = GetAttributeValue<AssemblyDefaultAliasAttribute>(assembly, x => x.DefaultAlias);
            SharedData.FONT = GetAttributeValue<AssemblyInformationalVersionAttribute>(assembly, x => x.InformationalVersion);

            // For example, a short name of "App" gives the package name "setupApp.msi".
            SharedData.PACKAGE_NAME = "setup" + PRODUCT_SHORTNAME + ".msi";
            SharedData.START_TIMESTAMP = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The path is <temp>\ORGANIZATION\<timestamp>, so each run gets its own folder keyed
            // by the second it started.
            SharedData.MSI_PATH = Path.Combine(Path.GetTempPath(), SharedData.ORGANIZATION, SharedData.START_TIMESTAMP);
        }

        public static string GetLogPath()
        {
            return MSI_PATH;
        }

        private static string GetAttributeValue<T>(Assembly assembly, Func<T, string> valueSelector) where T : Attribute
        {
            T attribute = assembly.GetCustomAttribute<T>();

            if (attribute == null)
            {
                // A missing attribute yields an empty string rather than null, so the string
                // building in Init still works.
                return string.Empty;
            }

            return valueSelector(attribute);
        }
    }
}
