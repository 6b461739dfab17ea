// Stand-in for the maker's PlasticGui workspace-creation helpers: the proposed workspace name, the
// input checks of names and paths, the short branch name, and saving a sign-in's profile (read
// back for the user a server is signed in to as), token and client configuration (profiles.conf
// and tokens.conf in the user config folder: server, working mode or user, user or token,
// tab-separated, one line per server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;
using PlasticGui.WorkspaceWindow.Home;
using StandInServer;

namespace PlasticGui
{
    /// <summary>
    /// Proposes a workspace name from the repository and branch ("docs", "docs_task1" for a
    /// branch other than main) that no local workspace has; a name the user typed is kept.
    /// </summary>
    public class CreateWorkspaceDialogUserAssistant
    {
        public static CreateWorkspaceDialogUserAssistant ForWkName(WorkspaceInfo[] workspaces)
        {
            return new CreateWorkspaceDialogUserAssistant(workspaces.Select(w => w.Name));
        }

        /// <summary>
        /// Where a folder browser starts: the path when it is a folder, else its nearest existing
        /// parent, else the home folder.
        /// </summary>
        public static string GetDefaultPath(string path)
        {
            string result = string.IsNullOrWhiteSpace(path) ? null : path.Trim();

            while (!string.IsNullOrEmpty(result) && !Directory.Exists(result))
                result = Path.GetDirectoryName(result);

            return string.IsNullOrEmpty(result) ? Platform.GetHomePath() : result;
        }

        public void RepositoryAndBranchChanged(string repository, string shortBranchName, string currentName)
        {
            if (!string.IsNullOrEmpty(currentName) && currentName != mProposedName)
            {
                mProposedName = currentName;
                return;
            }

            string name = shortBranchName == MAIN_BRANCH ? repository : repository + "_" + shortBranchName;
            mProposedName = name;

            for (int i = 2; mWorkspaceNames.Contains(mProposedName); i++)
                mProposedName = name + "_" + i;
        }

        public string GetProposedWorkspaceName()
        {
            return mProposedName;
        }

        CreateWorkspaceDialogUserAssistant(IEnumerable<string> workspaceNames)
        {
            mWorkspaceNames = new HashSet<string>(workspaceNames, StringComparer.OrdinalIgnoreCase);
        }

        string mProposedName;
        readonly HashSet<string> mWorkspaceNames;

        const string MAIN_BRANCH = "main";
    }

    public static class InputValidator
    {
        /// <summary>
        /// A workspace name is a folder name: not empty, no path or invalid characters.
        /// </summary>
        public static bool IsValidWorkspaceName(string name, out string error)
        {
            error = null;

            if (string.IsNullOrWhiteSpace(name))
                error = "The workspace name can't be empty.";
            else if (name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                     name.IndexOfAny(new[] { '/', '\\', ':', '@' }) >= 0)
                error = string.Format("'{0}' is not a valid workspace name.", name);

            return error == null;
        }

        /// <summary>
        /// A cloud workspace exists when the organization of the server (the client's server
        /// when none is given) has a repository of that name.
        /// </summary>
        public static void CheckWorkspaceExists(string name, string server, out string error)
        {
            string organization = ServerOrganizationParser.GetOrganizationFromServer(
                server ?? ClientConfig.Get().GetWorkspaceServer());

            error = organization != null && StandInRepositories.FindByName(organization, name) != null ?
                string.Format("A workspace named '{0}' already exists.", name) : null;
        }

        /// <summary>
        /// The path must be absolute, with valid characters, and not an existing file.
        /// </summary>
        public static bool IsValidWorkspacePath(string path, out string error)
        {
            error = null;

            if (string.IsNullOrWhiteSpace(path))
                error = "The path can't be empty.";
            else if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathFullyQualified(path))
                error = string.Format("'{0}' is not a valid full path.", path);
            else if (File.Exists(path))
                error = string.Format("'{0}' is a file.", path);

            return error == null;
        }
    }

    public static class ProfilesConfig
    {
        public static void SaveProfile(string server, SEIDWorkingMode mode, string user, string token)
        {
            ConfigFiles.Save(PROFILES_FILE, server, mode.ToString(), user);
        }

        /// <summary>
        /// The user of the server's profile, or null when it has none.
        /// </summary>
        public static string GetUser(string server)
        {
            string file = UserConfigFolder.GetConfigFile(PROFILES_FILE);
            string[] profile = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t'))
                .FirstOrDefault(p => p.Length > 2 && p[0] == server) : null;
            return profile?[2];
        }

        const string PROFILES_FILE = "profiles.conf";
    }

    public partial class PlasticAPI
    {
        public void SaveToken(string server, string user, string token, string tokenUser)
        {
            ConfigFiles.Save(TOKENS_FILE, server, user, token);
        }

        const string TOKENS_FILE = "tokens.conf";
    }

    static class ConfigFiles
    {
        /// <summary>
        /// Writes the server's line of a config file, replacing the one it had.
        /// </summary>
        internal static void Save(string fileName, string server, params string[] values)
        {
            string file = UserConfigFolder.GetConfigFile(fileName);
            List<string> lines = File.Exists(file) ?
                File.ReadAllLines(file).Where(l => l.Split('\t')[0] != server).ToList() : new List<string>();

            lines.Add(server + "\t" + string.Join("\t", values));
            File.WriteAllLines(file, lines);
        }
    }
}

namespace PlasticGui.Configuration.CloudEdition
{
    public static class CloudProjectActions
    {
        public static string CreateWorkspaceError(string message)
        {
            return "Cannot create the workspace: " + message;
        }
    }
}

namespace PlasticGui.Configuration.TeamEdition
{
    public static class ConfigurationActions
    {
        /// <summary>
        /// Saves the account the client works with: client.conf's user and server.
        /// </summary>
        public static void SaveClientConfig(string server, Codice.CM.Common.SEIDWorkingMode mode,
            string user, string password)
        {
            UserAccounts.Save(server, user);
        }
    }
}

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public static class GetShorten
    {
        /// <summary>
        /// The last part of a branch name: "/main/task1" gives "task1".
        /// </summary>
        public static string BranchName(string branchName)
        {
            return branchName.Substring(branchName.LastIndexOf('/') + 1);
        }
    }
}
