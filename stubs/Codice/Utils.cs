// Stand-in for the maker's Codice.Utils library: the user config folder, the platform and the
// program's own location. Only the members that the project calls.
using System;
using System.IO;

namespace Codice.Utils
{
    public static class UserConfigFolder
    {
        /// <summary>
        /// A relative name is taken inside the user's local application data folder; an absolute
        /// path is used as it is. The folder is created.
        /// </summary>
        public static void Initialize(string folder)
        {
            mFolder = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create),
                folder ?? string.Empty);

            Directory.CreateDirectory(mFolder);
        }

        public static string GetFolder()
        {
            return mFolder;
        }

        public static string GetSubFolder(string name)
        {
            string result = Path.Combine(mFolder, name);
            Directory.CreateDirectory(result);
            return result;
        }

        public static string GetConfigFile(string name)
        {
            return Path.Combine(mFolder, name);
        }

        static string mFolder;
    }

    public static class PlatformIdentifier
    {
        public static bool IsMac()
        {
            return OperatingSystem.IsMacOS();
        }

        public static bool IsWindows()
        {
            return OperatingSystem.IsWindows();
        }
    }

    public static class Platform
    {
        public static string GetHomePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }
    }

    public static class HttpUtility
    {
        public static string UrlDecode(string text)
        {
            return System.Net.WebUtility.UrlDecode(text);
        }
    }

    public static class ApplicationLocation
    {
        public static string GetAppPath()
        {
            return AppContext.BaseDirectory;
        }
    }
}

namespace Codice.Utils
{
    public static class OpenBrowser
    {
        /// <summary>
        /// Hands the address (a page or a folder) to the desktop's default handler; a failure is
        /// only logged. The stand-in server's pages are opened by the stand-in browser.
        /// </summary>
        public static void TryOpen(string url)
        {
            Codice.LogWrapper.LogManager.GetLogger("OpenBrowser").InfoFormat("Opening '{0}'", url);

            if (StandInServer.StandInAccounts.IsStandInPage(url))
            {
                StandInServer.StandInAccounts.OpenPage(url);
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Codice.LogWrapper.LogManager.GetLogger("OpenBrowser").ErrorFormat(
                    "Cannot open '{0}': {1}", url, ex.Message);
            }
        }
    }
}
