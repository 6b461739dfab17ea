/*
 * Carries the old workspaces file over to the drive's own file name, but only when the new file
 * does not exist yet and the old one does.
 */
using System.IO;

using Codice.Utils;

namespace CloudDrive
{
    public class UpgradeCloudDriveWorkspacesFile
    {
        public static void TryToUpgrade()
        {
            string oldPath = Path.Combine(
                UserConfigFolder.GetFolder(),
                "plastic.workspaces");

            string newPath = Path.Combine(
                UserConfigFolder.GetFolder(),
                Constants.CLOUD_DRIVE_WORKSPACES_FILE);

            if (File.Exists(newPath))
                return;

            if (!File.Exists(oldPath))
                return;

            try
            {
                MoveWithRetries.Move(oldPath, newPath);
            }
            catch
            {
                // If every move attempt fails, copying still gives the new name the file's data,
                // and the old file stays in place.
                File.Copy(oldPath, newPath);
            }
        }
    }
}
