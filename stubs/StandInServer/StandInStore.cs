// Stand-in for the servers: the web services (sign-in, organizations, datacenters, subscriptions,
// new-version check) and the repository server, served in-process from plain text files in one
// folder. Its path is the environment variable CLOUDDRIVE_SERVER_DIR, by default `standin-server`
// inside the user config folder; an empty store is created where none exists. Two programs with
// different config folders and the same CLOUDDRIVE_SERVER_DIR sync through it.
//
// Layout (text files are UTF-8 lines, fields separated by tabs; a missing file is an empty list):
//   users.txt                      name, id            the users the server knows (a cloud
//                                                      user's name is its email); browser
//                                                      sign-in signs in as the first one; no
//                                                      passwords are kept or checked
//   groups.txt                     name, id, members   members comma-separated
//   unityorganizations.txt         name, id           the signed-in user's Unity organizations
//   datacenters.txt                name, description (the first one is the default)
//   organizations.txt              name, datacenter, members (comma-separated): the cloud
//                                                      organizations created by subscriptions;
//                                                      a user's cloud sign-in lists those that
//                                                      name it. Its server "<org>@cloud" is
//                                                      available when organizations/<org> exists
//   servers.txt                    address (host:port), working mode (NameWorkingMode,
//                                  UPWorkingMode or SSOWorkingMode), version, auth providers
//                                  (comma-separated, for SSOWorkingMode: GitHub, AzureDevOps,
//                                  Google, Email, Cloud): the on-premises servers. A server is
//                                  known when it is listed here (or is an available cloud
//                                  server); discovery on the local network finds every line
//   newversion.txt                 key=value lines: version, link, text (\n for line breaks)
//                                  and, optional, date, noteslink (the release notes page) and
//                                  package (the upgrade package: a file's path in the store);
//                                  links in text are written [text](link:address)
//   organizations/<org>/shares.txt repository, users (comma-separated): the workspace shares
//   organizations/<org>/repositories/<repository>/
//       repository.txt             id, guid
//       branches.txt               id, name, guid, owner (user name), date, head changeset,
//                                  comment
//       changesets.txt             id, branch, parent, date, owner, comment
//       trees/<changeset id>.txt   path ("/dir/file"), content hash, size
//       content/<hash>             the file's bytes; the hash is SHA-1, lowercase hex
//       labels.txt                 id, name, changeset
//       uvcsconnection.txt         the connection to a regular workspace: id (guid), name,
//                                  path, target server, target repository id, target type
//                                  (Branch, Changeset, Label, Shelve), target id, metadata
//                                  changeset (-1 for none)
//     With no branches.txt the main branch "/main" is at changeset 0, whose tree is empty; a
//     checkin makes the next changeset on /main and moves its head.
// Dates are written in the round-trip format ("o").
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Utils;

namespace StandInServer
{
    public static class StandInStore
    {
        public const string DIR_ENV_VARIABLE = "CLOUDDRIVE_SERVER_DIR";

        public static string GetRoot()
        {
            string root = Environment.GetEnvironmentVariable(DIR_ENV_VARIABLE);

            if (string.IsNullOrEmpty(root))
                root = Path.Combine(UserConfigFolder.GetFolder(), "standin-server");

            Directory.CreateDirectory(root);
            return root;
        }

        public static string GetPath(params string[] relativePath)
        {
            List<string> parts = new List<string> { GetRoot() };
            parts.AddRange(relativePath);
            return Path.Combine(parts.ToArray());
        }

        /// <summary>
        /// The non-empty lines of a store file, split into tab-separated fields.
        /// </summary>
        public static List<string[]> ReadRecords(params string[] relativePath)
        {
            List<string[]> result = new List<string[]>();
            string file = GetPath(relativePath);

            if (!File.Exists(file))
                return result;

            foreach (string line in File.ReadAllLines(file))
            {
                if (!string.IsNullOrWhiteSpace(line))
                    result.Add(line.Split('\t'));
            }

            return result;
        }

        public static void WriteRecords(IEnumerable<string[]> records, params string[] relativePath)
        {
            string file = GetPath(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            List<string> lines = new List<string>();
            foreach (string[] record in records)
                lines.Add(string.Join("\t", record));

            File.WriteAllLines(file, lines);
        }
    }
}
