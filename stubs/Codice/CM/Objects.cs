// Stand-in for the maker's Codice.CM.Common library: the repository objects (repositories,
// branches, changesets, labels, attributes, code reviews, deleted items), server names, errors,
// file stamps, local change kinds, workspace shares, selectors and mount points. Only the members
// the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Codice.CM.Common
{
    public record RepId(uint Id, uint DeprecatedModuleId);

    /// <summary>
    /// A repository named on a server: "name@server".
    /// </summary>
    public class RepositorySpec
    {
        public string Name;
        public string Server;

        public override string ToString()
        {
            return Name + "@" + Server;
        }
    }

    public class RepositoryInfo
    {
        public RepId Id;
        public string Name;
        public string Server;

        public RepositoryInfo(RepId id, string name, string server)
        {
            Id = id;
            Name = name;
            Server = server;
        }

        public RepositoryInfo(RepId id, string name, string server, Guid guid, RepositoryType type)
            : this(id, name, server)
        {
        }

        public RepositorySpec GetRepSpec()
        {
            return new RepositorySpec { Name = Name, Server = Server };
        }

        public void SetExplicitResolvedServer(string server)
        {
            Server = server;
        }
    }

    /// <summary>
    /// What every repository object has: id, guid, owner, creation date and comment.
    /// </summary>
    public class RepObjectInfo
    {
        public long Id;
        public Guid GUID;
        public SEID Owner;
        public DateTime LocalTimeStamp;
        public string Comment;

        /// <summary>
        /// The same object of a repository: same kind and id.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((RepObjectInfo)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }

    public class BranchInfo : RepObjectInfo
    {
        public string Name;
        public long Changeset;
    }

    public class ChangesetInfo : RepObjectInfo
    {
        public long ChangesetId;
        public long BranchId;
    }

    /// <summary>
    /// A label, on a changeset.
    /// </summary>
    public class MarkerInfo : RepObjectInfo
    {
        public string Name;
        public long Changeset;
    }

    public class MarkerExtendedInfo : MarkerInfo
    {
        public string BranchName;
    }

    public class AttributeInfo : RepObjectInfo
    {
        public string Name;
    }

    [Flags]
    public enum CodeReviewStatus { UnderReview = 1, Reviewed = 2, ReworkRequired = 4 }

    public static class CodeReviewStatusExtensions
    {
        public static bool HasAllFlags(this CodeReviewStatus status, CodeReviewStatus flags)
        {
            return (status & flags) == flags;
        }
    }

    public class CodeReviewerInfo
    {
        public SEID Reviewer;
    }

    /// <summary>
    /// A code review: its title, its status (a CodeReviewStatus value), the reviewers, the counts
    /// of its comments and the date it last changed.
    /// </summary>
    public class ReviewInfo : RepObjectInfo
    {
        public string Title;
        public int StatusId;
        public int UserCommentsCount;
        public int UnansweredQuestionsCount;
        public int UnresolvedChangesCount;
        public DateTime LocalModifiedTimeStamp;
        public List<CodeReviewerInfo> Reviewers;
    }

    /// <summary>
    /// An item deleted from the repository: its path and the revision of the directory it was
    /// deleted from.
    /// </summary>
    public class RemovedRealizationInfo : RepObjectInfo
    {
        public class DirRevision
        {
            public long Changeset;
            public long BranchId;
        }

        public string CmPath;
        public DirRevision DirRev;
    }

    public class ErrorMessage
    {
        public string Path { get; private set; }
        public string Error { get; private set; }

        public ErrorMessage(string path, string error)
        {
            Path = path;
            Error = error;
        }

        public void UpdatePath(string path)
        {
            Path = path;
        }
    }

    public class ItemError
    {
        public readonly string Path;
        public readonly Exception Error;

        public ItemError(string path, Exception error)
        {
            Path = path;
            Error = error;
        }
    }

    public class CmException : Exception
    {
        public readonly string KeyMessage;

        public CmException(string keyMessage, string message) : base(message)
        {
            KeyMessage = keyMessage;
        }

        public CmException(string keyMessage) : this(keyMessage, keyMessage)
        {
        }
    }

    /// <summary>
    /// A cloud server is named "organization@alias"; a server name with no '@' has no
    /// organization.
    /// </summary>
    public static class ServerOrganizationParser
    {
        public static string GetOrganizationFromServer(string server)
        {
            if (string.IsNullOrEmpty(server))
                return null;

            int index = server.IndexOf('@');
            return index > 0 ? server.Substring(0, index) : null;
        }
    }

    /// <summary>
    /// A file's last write time and size; a missing file has a zero stamp.
    /// </summary>
    public class FileStamp
    {
        public readonly long TimeTicks;
        public readonly long Size;

        public FileStamp() : this(0, 0) { }

        public FileStamp(long timeTicks, long size)
        {
            TimeTicks = timeTicks;
            Size = size;
        }

        public FileStamp(string path)
        {
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
                return;

            TimeTicks = info.LastWriteTimeUtc.Ticks;
            Size = info.Length;
        }

        public override bool Equals(object obj)
        {
            return obj is FileStamp other && other.TimeTicks == TimeTicks && other.Size == Size;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TimeTicks, Size);
        }
    }

    public class SpecGenerator
    {
        /// <summary>
        /// Parses "name@server"; the server is all after the first '@'. Null when either part is
        /// missing.
        /// </summary>
        public RepositorySpec GenRepositorySpec(bool bUseDefaultServer, string spec, string defaultServer)
        {
            int index = spec == null ? -1 : spec.IndexOf('@');
            if (index <= 0 || index == spec.Length - 1)
                return null;

            return new RepositorySpec
            {
                Name = spec.Substring(0, index),
                Server = spec.Substring(index + 1)
            };
        }

        /// <summary>
        /// Parses a branch spec "br:/main/task@repository@server"; the resolver completes the
        /// server. Any other kind of spec is an error.
        /// </summary>
        public object GetObjectSpec(string spec, IServerResolver serverResolver)
        {
            const string BRANCH_PREFIX = "br:";

            int index = spec.StartsWith(BRANCH_PREFIX) ? spec.IndexOf('@') : -1;
            RepositorySpec repSpec = index < 0 ? null : GenRepositorySpec(false, spec.Substring(index + 1), null);

            if (repSpec == null || index == BRANCH_PREFIX.Length)
                throw new FormatException(string.Format("'{0}' is not a branch spec.", spec));

            repSpec.Server = serverResolver.ResolveServer(repSpec.Server);
            return new BranchSpec { name = spec.Substring(BRANCH_PREFIX.Length, index - BRANCH_PREFIX.Length), repSpec = repSpec };
        }
    }

    public static class CloudServer
    {
        /// <summary>
        /// "organization@alias", e.g. "acme@cloud".
        /// </summary>
        public static string BuildFullyQualifiedName(string organization, string alias)
        {
            return organization + "@" + alias;
        }
    }

    public class BranchSpec
    {
        public string name;
        public RepositorySpec repSpec;
    }

    public interface IServerResolver
    {
        /// <summary>
        /// The full name of a server a spec names, e.g. an organization's cloud server.
        /// </summary>
        string ResolveServer(string server);
    }

    [Flags]
    public enum ChangeTypes
    {
        None = 0,
        Added = 1,
        Private = 2,
        CheckedOut = 4,
        Changed = 8,
        Deleted = 16,
        LocallyDeleted = 32,
        Ignored = 64,
        Cloaked = 128,
        Moved = 256
    }

    /// <summary>
    /// A local change: paths are workspace-relative with '/' separators and a leading '/'.
    /// SrcPath is set for moves; Hash is the new content's hash (null for deletes).
    /// </summary>
    public class ChangeInfo
    {
        public ChangeTypes ChangeType;
        public string Path;
        public string SrcPath;
        public string Hash;
    }

    public class MovedMatchingOptions
    {
        public double AllowedChangesPerUnit;
        public bool bTxtMatchingOnlySameExtension;
        public bool bBinMatchingOnlySameExtension;
        public bool bIgnoreEolAndWhitespaces;
    }
}

namespace Codice.CM.Common.Workspaces
{
    public class WorkspaceShareInfo
    {
        public RepId RepositoryId;
        public string Name;
    }

    public enum UvcsConnectionTargetType : byte { Branch, Changeset, Label, Shelve }

    public enum UvcsConnectionWorkspaceType { Changeset, EmptyBranch, FullyChecked }

    /// <summary>
    /// The server's record of a drive repository's connection to a regular workspace: its id,
    /// name and path inside the drive folder, its target, and the changeset its metadata is at
    /// (-1 for none).
    /// </summary>
    public record UvcsConnectionInfo(
        Guid Id,
        string Name,
        string Path,
        string TargetServer,
        RepId TargetRepId,
        int TargetId,
        UvcsConnectionTargetType TargetType,
        int MetadataId);
}

namespace Codice.CM.Common.Selectors
{
    public class WorkspaceSelector
    {
        public RepositorySelector[] Selectors;
    }

    public class RepositorySelector
    {
        public string name;
        public ItemSelector[] items;
    }

    public class ItemSelector
    {
        public BranchSelector branch;
        public NamedSelector label;
        public NamedSelector shelve;
    }

    public class BranchSelector
    {
        public string name;
        public string changeset;
    }

    public class NamedSelector
    {
        public string name;
    }

    /// <summary>
    /// Reads selectors written as: repository "name@server", path "/", then one rule:
    /// smartbranch|branch|br "name" [changeset "id"], label "name" or shelve "id".
    /// </summary>
    public static class SelectorManager
    {
        public static WorkspaceSelector ParseSelector(string text)
        {
            List<RepositorySelector> repositories = new List<RepositorySelector>();
            List<ItemSelector> items = null;

            foreach (Match match in Regex.Matches(text ?? string.Empty, "(\\w+)\\s+\"([^\"]*)\""))
            {
                string keyword = match.Groups[1].Value;
                string value = match.Groups[2].Value;

                if (keyword == "repository" || keyword == "rep")
                {
                    items = new List<ItemSelector>();
                    repositories.Add(new RepositorySelector { name = value });
                    continue;
                }

                if (items == null)
                    return null;

                switch (keyword)
                {
                    case "path":
                        break;
                    case "smartbranch":
                    case "branch":
                    case "br":
                        items.Add(new ItemSelector { branch = new BranchSelector { name = value } });
                        break;
                    case "changeset":
                        if (items.Count == 0 || items[items.Count - 1].branch == null)
                            return null;
                        items[items.Count - 1].branch.changeset = value;
                        break;
                    case "label":
                        items.Add(new ItemSelector { label = new NamedSelector { name = value } });
                        break;
                    case "shelve":
                        items.Add(new ItemSelector { shelve = new NamedSelector { name = value } });
                        break;
                    default:
                        return null;
                }

                repositories[repositories.Count - 1].items = items.ToArray();
            }

            return new WorkspaceSelector { Selectors = repositories.ToArray() };
        }
    }
}

namespace Codice.CM.Common.Mount
{
    public class MountPointId
    {
        public static readonly MountPointId WORKSPACE_ROOT = new MountPointId();
    }
}
