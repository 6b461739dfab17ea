using System.IO;

using Codice.Utils;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// The config files of the desktop version-control client, in its own config folder
    /// ("plastic4") beside this program's user config folder.
    /// </summary>
    internal static class VcsConfigFileLocation
    {
        internal static string Get(string fileName)
        {
            return Path.Combine(
                Path.GetDirectoryName(UserConfigFolder.GetFolder().TrimEnd(Path.DirectorySeparatorChar)),
                "plastic4",
                fileName);
        }
    }
}
