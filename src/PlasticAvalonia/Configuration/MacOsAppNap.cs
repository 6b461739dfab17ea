using System;
using System.Diagnostics;
using System.IO;

namespace PlasticAvalonia.Configuration
{
    internal static class MacOsApp
    {
        /// <summary>
        /// The .app bundle folder that holds the running program, or null when it runs outside one.
        /// </summary>
        internal static string GetFolderPath()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);

            while (dir != null && !dir.Name.EndsWith(".app", StringComparison.OrdinalIgnoreCase))
                dir = dir.Parent;

            return dir?.FullName;
        }
    }

    /// <summary>
    /// Sets NSAppSleepDisabled in the user defaults of the bundle, so macOS does not throttle the
    /// program while it runs in the background.
    /// </summary>
    internal static class MacOsAppNap
    {
        internal static void Disable(string appFolderPath)
        {
            if (string.IsNullOrEmpty(appFolderPath))
                return;

            string bundleId = RunDefaults(
                "read", Path.Combine(appFolderPath, "Contents", "Info"), "CFBundleIdentifier");

            if (string.IsNullOrEmpty(bundleId))
                return;

            RunDefaults("write", bundleId, "NSAppSleepDisabled", "-bool", "YES");
        }

        static string RunDefaults(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("defaults")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };

            foreach (string arg in args)
                info.ArgumentList.Add(arg);

            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return process.ExitCode == 0 ? output : null;
            }
        }
    }
}
