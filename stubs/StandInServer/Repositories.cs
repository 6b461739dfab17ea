// Stand-in for the repository server: the part of the store (see StandInStore.cs for the layout)
// that holds each organization's workspace shares and repositories, with their branches,
// changesets, trees, contents, labels and the connection of a drive repository to a regular
// workspace. A new repository's main branch is at changeset 0, whose tree is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

using Codice.CM.Common;
using Codice.CM.Common.Workspaces;

namespace StandInServer
{
    public static class StandInRepositories
    {
        public const string MAIN_BRANCH = "/main";

        public class Repository
        {
            public string Organization;
            public string Name;
            public uint Id;
        }

        public static bool OrganizationExists(string organization)
        {
            return !string.IsNullOrEmpty(organization) &&
                Directory.Exists(StandInStore.GetPath("organizations", organization));
        }

        /// <summary>
        /// The names of the repositories that the organization shares with the user.
        /// </summary>
        public static List<string> GetSharedRepositories(string organization, string user)
        {
            List<string> result = new List<string>();

            foreach (string[] share in StandInStore.ReadRecords("organizations", organization, "shares.txt"))
            {
                if (share.Length < 2)
                    continue;

                if (share[1].Split(',').Any(u => u.Trim().Equals(user, StringComparison.OrdinalIgnoreCase)))
                    result.Add(share[0]);
            }

            return result;
        }

        /// <summary>
        /// Makes a new, empty repository in the organization, with the next free id; a name that
        /// is taken is an error.
        /// </summary>
        public static Repository CreateRepository(string organization, string name)
        {
            if (FindByName(organization, name) != null)
                throw new CmException("REP_ALREADY_EXISTS",
                    string.Format("The repository '{0}' already exists.", name));

            uint id = GetRepositories(organization).Select(r => r.Id).DefaultIfEmpty(0u).Max() + 1;
            StandInStore.WriteRecords(
                new[] { new[] { id.ToString(), Guid.NewGuid().ToString() } },
                "organizations", organization, "repositories", name, "repository.txt");

            return new Repository { Organization = organization, Name = name, Id = id };
        }

        /// <summary>
        /// Adds the user to the users the organization shares the repository with.
        /// </summary>
        public static void ShareRepository(string organization, string name, string user)
        {
            List<string[]> shares = StandInStore.ReadRecords("organizations", organization, "shares.txt");
            string[] share = shares.Find(s => s[0] == name);

            if (share == null)
                shares.Add(new[] { name, user });
            else if (!GetSharedRepositories(organization, user).Contains(name))
                share[share.Length - 1] = share.Length < 2 || share[1].Length == 0 ? user : share[1] + "," + user;

            StandInStore.WriteRecords(shares, "organizations", organization, "shares.txt");
        }

        public static Repository FindById(string organization, uint id)
        {
            return GetRepositories(organization).Find(r => r.Id == id);
        }

        public static Repository FindByName(string organization, string name)
        {
            return GetRepositories(organization).Find(r => r.Name == name);
        }

        public static List<BranchInfo> GetBranches(Repository repository)
        {
            List<BranchInfo> result = new List<BranchInfo>();

            foreach (string[] record in ReadRecords(repository, "branches.txt"))
            {
                result.Add(new BranchInfo
                {
                    Id = long.Parse(record[0]),
                    Name = record[1],
                    GUID = Guid.Parse(record[2]),
                    Owner = StandInUsers.GetOwner(record[3]),
                    LocalTimeStamp = ParseDate(record[4]),
                    Changeset = long.Parse(record[5]),
                    Comment = record.Length > 6 ? record[6] : string.Empty
                });
            }

            return result;
        }

        /// <summary>
        /// The main branch; a repository with no branches yet has it at changeset 0.
        /// </summary>
        public static BranchInfo GetMainBranch(Repository repository)
        {
            BranchInfo result = GetBranches(repository).Find(b => b.Name == MAIN_BRANCH);

            if (result != null)
                return result;

            return new BranchInfo
            {
                Id = 1, Name = MAIN_BRANCH, GUID = Guid.Empty, Owner = null,
                LocalTimeStamp = DateTime.Now, Changeset = 0, Comment = string.Empty
            };
        }

        public static List<ChangesetInfo> GetChangesets(Repository repository)
        {
            return ReadRecords(repository, "changesets.txt").Select(r => new ChangesetInfo
            {
                Id = long.Parse(r[0]),
                ChangesetId = long.Parse(r[0]),
                BranchId = long.Parse(r[1]),
                LocalTimeStamp = ParseDate(r[3]),
                Owner = StandInUsers.GetOwner(r[4]),
                Comment = r.Length > 5 ? r[5] : string.Empty
            }).ToList();
        }

        public static ChangesetInfo GetChangeset(Repository repository, long id)
        {
            ChangesetInfo changeset = GetChangesets(repository).Find(c => c.ChangesetId == id);

            if (changeset != null)
                return changeset;

            return id == 0 ? new ChangesetInfo { Id = 0, ChangesetId = 0, BranchId = GetMainBranch(repository).Id } : null;
        }

        public static List<MarkerInfo> GetLabels(Repository repository)
        {
            return ReadRecords(repository, "labels.txt").Select(r => new MarkerInfo
            {
                Id = long.Parse(r[0]), Name = r[1], Changeset = long.Parse(r[2])
            }).ToList();
        }

        /// <summary>
        /// The files of a changeset by path ("/dir/file"); changeset 0 and unknown ones are empty.
        /// </summary>
        public static Dictionary<string, RevisionInfo> ReadTree(Repository repository, long changesetId)
        {
            Dictionary<string, RevisionInfo> result = new Dictionary<string, RevisionInfo>();

            foreach (string[] record in ReadRecords(repository, "trees", changesetId + ".txt"))
            {
                string path = record[0].StartsWith("/") ? record[0] : "/" + record[0];
                result[path] = RevisionInfo.ForFile(record[1], long.Parse(record[2]));
            }

            return result;
        }

        public static byte[] ReadContent(Repository repository, string hash)
        {
            return File.ReadAllBytes(GetRepositoryPath(repository, "content", hash));
        }

        public static void WriteContent(Repository repository, string hash, string sourceFile)
        {
            string path = GetRepositoryPath(repository, "content", hash);
            if (File.Exists(path))
                return;

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmpPath = path + "." + Guid.NewGuid().ToString("N");
            File.Copy(sourceFile, tmpPath);
            File.Move(tmpPath, path, true);
        }

        /// <summary>
        /// Makes a changeset on the main branch with the given tree, if the main head is still the
        /// parent; returns its id, or -1 when the head moved on.
        /// </summary>
        public static long Checkin(
            Repository repository, long parentId, IDictionary<string, RevisionInfo> tree,
            string owner, string comment)
        {
            using (AcquireLock(repository))
            {
                BranchInfo main = GetMainBranch(repository);

                if (main.Changeset != parentId)
                    return -1;

                List<string[]> changesets = ReadRecords(repository, "changesets.txt");
                long id = Math.Max(main.Changeset, changesets.Select(c => long.Parse(c[0])).DefaultIfEmpty(0).Max()) + 1;
                string date = DateTime.Now.ToString("o");

                StandInStore.WriteRecords(
                    tree.OrderBy(f => f.Key, StringComparer.Ordinal).Select(
                        f => new[] { f.Key, f.Value.Hash, f.Value.Size.ToString(CultureInfo.InvariantCulture) }),
                    GetRelativePath(repository, "trees", id + ".txt"));

                changesets.Add(new[] { id.ToString(), main.Id.ToString(), parentId.ToString(), date, owner, comment });
                StandInStore.WriteRecords(changesets, GetRelativePath(repository, "changesets.txt"));

                List<string[]> branches = ReadRecords(repository, "branches.txt");
                string[] mainRecord = branches.Find(b => b[1] == MAIN_BRANCH);
                if (mainRecord == null)
                {
                    mainRecord = new[] { main.Id.ToString(), MAIN_BRANCH, Guid.NewGuid().ToString(), owner, date, "0", "main branch" };
                    branches.Insert(0, mainRecord);
                }
                mainRecord[5] = id.ToString();
                StandInStore.WriteRecords(branches, GetRelativePath(repository, "branches.txt"));

                return id;
            }
        }

        public static UvcsConnectionInfo GetUvcsConnection(Repository repository)
        {
            List<string[]> records = ReadRecords(repository, "uvcsconnection.txt");
            if (records.Count == 0)
                return null;

            string[] r = records[0];
            return new UvcsConnectionInfo(
                Guid.Parse(r[0]), r[1], r[2], r[3], new RepId(uint.Parse(r[4]), 0), int.Parse(r[6]),
                Enum.Parse<UvcsConnectionTargetType>(r[5]), int.Parse(r[7]));
        }

        public static void SaveUvcsConnection(Repository repository, UvcsConnectionInfo connection)
        {
            StandInStore.WriteRecords(
                new[]
                {
                    new[]
                    {
                        connection.Id.ToString(), connection.Name, connection.Path, connection.TargetServer,
                        connection.TargetRepId.Id.ToString(), connection.TargetType.ToString(),
                        connection.TargetId.ToString(), connection.MetadataId.ToString()
                    }
                },
                GetRelativePath(repository, "uvcsconnection.txt"));
        }

        /// <summary>
        /// The content hash the store keys contents by: SHA-1, lowercase hex.
        /// </summary>
        public static string ComputeHash(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return Convert.ToHexString(SHA1.HashData(stream)).ToLowerInvariant();
        }

        public static List<Repository> GetRepositories(string organization)
        {
            List<Repository> result = new List<Repository>();
            string dir = StandInStore.GetPath("organizations", organization, "repositories");

            if (!Directory.Exists(dir))
                return result;

            foreach (string repositoryDir in Directory.GetDirectories(dir))
            {
                string name = Path.GetFileName(repositoryDir);
                List<string[]> records = StandInStore.ReadRecords(
                    "organizations", organization, "repositories", name, "repository.txt");

                if (records.Count > 0 && uint.TryParse(records[0][0], out uint id))
                    result.Add(new Repository { Organization = organization, Name = name, Id = id });
            }

            return result;
        }

        static IDisposable AcquireLock(Repository repository)
        {
            string path = GetRepositoryPath(repository, "lock");
            DateTime limit = DateTime.UtcNow.AddSeconds(30);

            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.DeleteOnClose);
                }
                catch (IOException) when (DateTime.UtcNow < limit)
                {
                    Thread.Sleep(50);
                }
            }
        }

        static List<string[]> ReadRecords(Repository repository, params string[] relativePath)
        {
            return StandInStore.ReadRecords(GetRelativePath(repository, relativePath));
        }

        static string GetRepositoryPath(Repository repository, params string[] relativePath)
        {
            return StandInStore.GetPath(GetRelativePath(repository, relativePath));
        }

        static string[] GetRelativePath(Repository repository, params string[] relativePath)
        {
            List<string> result = new List<string>
            {
                "organizations", repository.Organization, "repositories", repository.Name
            };
            result.AddRange(relativePath);
            return result.ToArray();
        }

        static DateTime ParseDate(string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result)
                ? result : DateTime.MinValue;
        }
    }
}
