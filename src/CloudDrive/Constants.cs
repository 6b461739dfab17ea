namespace CloudDrive
{
    class Constants
    {
        internal const string CLOUD_DRIVE_WK_CONFIG_DIR = ".branomex";

        /// <summary>
        /// Must match the name passed to WorkspacesFile.SetName at startup.
        /// </summary>
        internal const string CLOUD_DRIVE_WORKSPACES_FILE = "clouddrive.workspaces";

        /// <summary>
        /// The drive settings file, in the user config folder.
        /// </summary>
        internal const string CLOUD_DRIVE_CONFIG_FILE = "branomex.conf";
    }
}
