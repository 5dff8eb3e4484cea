/*
 * Strongly typed access to Resources.resx: its ResourceManager, and a property for each string
 * the code reads by name.
 */
using System.Resources;

namespace winBundle.resources.i18n
{
    internal static class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("winBundle.resources.i18n.Resources", typeof(Resources).Assembly);

        public static string DownloadingCaption => ResourceManager.GetString("DownloadingCaption");

        public static string InstallingCaption => ResourceManager.GetString("InstallingCaption");

        public static string FinalizingCaption => ResourceManager.GetString("FinalizingCaption");
    }
}
