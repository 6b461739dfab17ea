/*
 * Runs the built program as a child process with an empty DISPLAY so its UI cannot start, then
 * checks what its start left on disk. With --configfolder, an old-style config folder is upgraded
 * to the drive's names and logging is set up; without it, the config folder goes under
 * XDG_DATA_HOME. The settings file is also read and written back through its parser. NewFolder and
 * ReadShared are internal and also serve the other test classes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Xunit;

namespace CloudDrive.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartWithConfigFolderUpgradesAndLogs()
        {
            string cfg = NewFolder();
            string wkId = Guid.NewGuid().ToString();
            // An old workspaces file (name, path, id) and a metadata folder named after the id, in
            // the layout the start upgrades.
            File.WriteAllText(Path.Combine(cfg, "plastic.workspaces"), "wk\t/tmp/wk\t" + wkId + "\n");
            File.WriteAllText(Path.Combine(cfg, "client.conf"), "");
            Directory.CreateDirectory(Path.Combine(cfg, "wkspaces", ".plastic-" + wkId));

            string logFile = Path.Combine(cfg, "logs", "branomex.log.txt");
            // Only the log file is waited for; the upgrade's results are checked after the program
            // has been stopped.
            RunProgramUntil(() => File.Exists(logFile), null, "--configfolder=" + cfg);

            // The old workspaces file is gone and the drive's own file keeps the workspace id.
            Assert.False(File.Exists(Path.Combine(cfg, "plastic.workspaces")));
            Assert.Contains(wkId, File.ReadAllText(Path.Combine(cfg, Constants.CLOUD_DRIVE_WORKSPACES_FILE)));
            Assert.True(Directory.Exists(Path.Combine(cfg, "wkspaces", ".branomex-" + wkId)));
            Assert.Contains("clouddrivewkconfigdir=.branomex", File.ReadAllText(Path.Combine(cfg, "client.conf")));
            Assert.Contains("<log4net>", File.ReadAllText(Path.Combine(cfg, "branomex.log.conf")));
            // ReadShared opens the log with ReadWrite sharing, so the read works even if a writer
            // still holds it.
            Assert.Contains("version: ", ReadShared(logFile));
        }

        [Fact]
        public void StartWithoutConfigFolderUsesDefault()
        {
            string dataHome = NewFolder();
            string logConf = Path.Combine(dataHome, "branomex", "branomex.log.conf");

            // Without --configfolder the config folder is made under XDG_DATA_HOME, here a fresh
            // temporary folder.
            RunProgramUntil(() => File.Exists(logConf), dataHome);

            Assert.True(File.Exists(logConf));
        }

        [Fact]
        public void SettingsFileIsReadAndWrittenBackUnchanged()
        {
            string file = Path.Combine(NewFolder(), Constants.CLOUD_DRIVE_CONFIG_FILE);
            string[] lines =
            {
                "# drive settings",
                "updateorganizationsperiod=00:10:00",
                "updateworkspacelistperiod=00:00:30",
                "updateworkspacecontentperiod=00:00:02",
                "clouddrivepath=/home/user/Drive",
                "issyncingpaused=true"
            };
            // A comment line and a fixed order are included, so writing back must keep both for
            // the lines to compare equal.
            File.WriteAllLines(file, lines);

            BranoMexConfig config = ParseBranoMexConfig.FromFile(file);

            Assert.Equal(TimeSpan.FromMinutes(10), config.UpdateOrganizationsPeriod);
            Assert.Equal(TimeSpan.FromSeconds(30), config.UpdateWorkspaceListPeriod);
            Assert.Equal(TimeSpan.FromSeconds(2), config.UpdateWorkspaceContentPeriod);
            Assert.Equal("/home/user/Drive", config.CloudDrivePath);
            Assert.True(config.IsSyncingPaused);

            ParseBranoMexConfig.ToFile(config, file);

            Assert.Equal(lines, File.ReadAllLines(file));
        }

        internal static string NewFolder()
        {
            // The N format gives 32 hex digits without hyphens; each call gets a folder of its
            // own, which is left in place afterwards.
            string result = Path.Combine(Path.GetTempPath(), "clouddrive-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// Starts the program with no display; it ends by itself once the UI cannot start, or is
        /// stopped once the condition holds.
        /// </summary>
        static void RunProgramUntil(Func<bool> condition, string dataHome, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CloudDrive.dll"));
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            // With an empty DISPLAY the UI has no display to open, so the program ends by itself
            // after its start.
            info.Environment["DISPLAY"] = "";
            if (dataHome != null)
                info.Environment["XDG_DATA_HOME"] = dataHome;

            using (Process process = Process.Start(info))
            {
                // Reading both streams asynchronously keeps the child from blocking on a full
                // output pipe.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                DateTime limit = DateTime.UtcNow.AddSeconds(60);
                // The loop stops on exit, on the condition or after 60 seconds without saying
                // which, so callers assert the outcome themselves.
                while (!process.HasExited && !condition() && DateTime.UtcNow < limit)
                    Thread.Sleep(100);

                // A half-second grace lets the program finish writing after the condition first
                // holds; Kill(true) then ends its whole process tree.
                Thread.Sleep(500);
                if (!process.HasExited)
                    process.Kill(true);
                process.WaitForExit();
            }
        }

        internal static string ReadShared(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
