using Codice.CM.Common;
using Codice.CM.Common.Workspaces;

using Codice.Client.Common;

using System.IO;
using Codice.CM.WorkspaceServer;

namespace CloudDrive.Monitoring
{
    /// <summary>
    /// Immutable record of a linked workspace's identity, target and file stamps, used to tell
    /// whether the link changed since it was saved.
    /// </summary>
    internal class UvcsConnectionSnapshot
    {
        internal readonly System.Guid Id;
        internal readonly string Name;
        internal readonly string Path;

        internal readonly FileStamp WorkspaceFileStamp;
        internal readonly string TargetServer;
        internal readonly RepId TargetRepId;
        internal readonly int TargetId;
        internal readonly UvcsConnectionTargetType TargetType;

        internal readonly FileStamp SelectorFileStamp;
        internal readonly int MetadataId;
        internal readonly FileStamp TreeFileStamp;

        internal readonly FileStamp FullyCheckedDirectoriesFileStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="UvcsConnectionSnapshot"/> class.
        /// </summary>
        /// <param name="id">The workspace identifier.</param>
        /// <param name="name">The workspace name.</param>
        /// <param name="path">The workspace path.</param>
        /// <param name="workspaceFileStamp">The timestamp of the workspace file.</param>
        /// <param name="targetServer">The target server of the workspace.</param>
        /// <param name="targetRepId">The target repository id.</param>
        /// <param name="targetId">The target id (branch/changeset/label).</param>
        /// <param name="targetType">The type of the target (branch/changeset/label).</param>
        /// <param name="selectorFileStamp">The timestamp of the selector file.</param>
        /// <param name="metadataId">The changeset of the metadata associated with the workspace.</param>
        /// <param name="treeFileStamp">The timestamp of the tree file.</param>
        /// <param name="fullyCheckedDirectoriesFileStamp">The timestamp of the file containing the fully checked directories.</param>
        internal UvcsConnectionSnapshot(System.Guid id, string name, string path, FileStamp workspaceFileStamp, string targetServer, RepId targetRepId, int targetId, UvcsConnectionTargetType targetType, FileStamp selectorFileStamp, int metadataId, FileStamp treeFileStamp, FileStamp fullyCheckedDirectoriesFileStamp)
        {
            this.Id = id;
            this.Name = name;
            this.Path = path;
            this.WorkspaceFileStamp = workspaceFileStamp;
            this.TargetServer = targetServer;
            this.TargetRepId = targetRepId;
            this.TargetId = targetId;
            this.TargetType = targetType;
            this.SelectorFileStamp = selectorFileStamp;
            this.MetadataId = metadataId;
            this.TreeFileStamp = treeFileStamp;
            this.FullyCheckedDirectoriesFileStamp = fullyCheckedDirectoriesFileStamp;
        }

        internal static class Store
        {
            /// <summary>
            /// Deletes the Vcs Monitoring snapshot file for the given Cloud Drive workspace if existing.
            /// </summary>
            /// <param name="cloudDriveWk">The Cloud Drive information.</param>
            internal static void Delete(WorkspaceInfo cloudDriveWk)
            {
                string vcsSnapshot;
                if (!TryGetSnapshotFile(cloudDriveWk, out vcsSnapshot))
                {
                    return;
                }
                File.Delete(vcsSnapshot);
            }

            /// <summary>
            /// Gets the Vcs Monitoring snapshot for the given Cloud Drive workspace.
            /// </summary>
            /// <param name="cloudDriveWk">The Cloud Drive information.</param>
            /// <returns>The Vcs Monitoring snapshot associated to the workspace; null if not existing.</returns>
            internal static UvcsConnectionSnapshot Read(WorkspaceInfo cloudDriveWk)
            {
                string vcsSnapshot;
                if (!TryGetSnapshotFile(cloudDriveWk, out vcsSnapshot))
                {
                    return null;
                }

                return ReadFromFile(vcsSnapshot);
            }

            /// <summary>
            /// Saves the snapshot as the one snapshot file of the Cloud Drive workspace, named
            /// after the connected workspace's id; any other snapshot file is removed.
            /// </summary>
            internal static void Save(WorkspaceInfo cloudDriveWk, UvcsConnectionSnapshot snapshot)
            {
                string dir = WorkspaceConfigFile.GetPlasticWkConfigPath(cloudDriveWk);
                Directory.CreateDirectory(dir);

                foreach (string file in Directory.GetFiles(dir, UVCS_CONNECTION_SNAPSHOT_FILE_PREFIX + "*"))
                    File.Delete(file);

                SaveToFile(snapshot, System.IO.Path.Combine(dir, UVCS_CONNECTION_SNAPSHOT_FILE_PREFIX + snapshot.Id));
            }

            internal static void SaveToFile(UvcsConnectionSnapshot snapshot, string path)
            {
                // OpenOrCreate does not truncate, so a shorter new snapshot leaves old trailing
                // bytes; the reader ignores them because it stops after the last known field.
                using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // Field order here must match ReadFromFile exactly; new fields go at the end
                    // with a VERSION bump.
                    writer.Write(VERSION);
                    WriteGuid(snapshot.Id, writer);
                    writer.Write(snapshot.Name);
                    writer.Write(snapshot.Path);
                    WriteFileStamp(snapshot.WorkspaceFileStamp, writer);
                    writer.Write(snapshot.TargetServer);
                    WriteRepId(snapshot.TargetRepId, writer);
                    writer.Write(snapshot.TargetId);
                    // TargetType is stored as one byte, so its enum values must stay within 0 to
                    // 255.
                    writer.Write((byte)snapshot.TargetType);
                    WriteFileStamp(snapshot.SelectorFileStamp, writer);
                    writer.Write(snapshot.MetadataId);
                    WriteFileStamp(snapshot.TreeFileStamp, writer);
                    WriteFileStamp(snapshot.FullyCheckedDirectoriesFileStamp, writer);
                }
            }

            internal static UvcsConnectionSnapshot ReadFromFile(string path)
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                using (FileStream stream = new FileStream(path, FileMode.Open))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Files written by a newer format are rejected with null, since their layout
                    // is unknown here.
                    byte version = reader.ReadByte();

                    if (version > VERSION)
                    {
                        return null;
                    }

                    return new UvcsConnectionSnapshot(
                    id: ReadGuid(reader),
                    name: reader.ReadString(),
                    path: reader.ReadString(),
                    workspaceFileStamp: ReadFileStamp(reader),
                    targetServer: reader.ReadString(),
                    targetRepId: ReadRepId(reader),
                    targetId: reader.ReadInt32(),
                    targetType: (UvcsConnectionTargetType)reader.ReadByte(),
                    selectorFileStamp: ReadFileStamp(reader),
                    metadataId: reader.ReadInt32(),
                    treeFileStamp: ReadFileStamp(reader),
                    fullyCheckedDirectoriesFileStamp: version == 0
                        ? new FileStamp()
                        : ReadFileStamp(reader)
                    );
                }
            }

            private static void WriteGuid(System.Guid guid, BinaryWriter writer)
            {
                writer.Write(guid.ToByteArray());
            }

            private static System.Guid ReadGuid(BinaryReader reader)
            {
                // Reads the 16 bytes written by Guid.ToByteArray; a truncated file yields fewer
                // bytes and the Guid constructor throws.
                return new System.Guid(reader.ReadBytes(16));
            }

            private static void WriteFileStamp(FileStamp fileStamp, BinaryWriter writer)
            {
                writer.Write(fileStamp.TimeTicks);
                writer.Write(fileStamp.Size);
            }

            private static FileStamp ReadFileStamp(BinaryReader reader)
            {
                // Argument order must match WriteFileStamp: ticks first, then size.
                return new FileStamp(
                    reader.ReadInt64(),
                    reader.ReadInt64());
            }

            private static void WriteRepId(RepId repId, BinaryWriter writer)
            {
                writer.Write(repId.Id);
                writer.Write(repId.DeprecatedModuleId);
            }

            private static RepId ReadRepId(BinaryReader reader)
            {
                // Reads Id then DeprecatedModuleId as unsigned 32-bit values, matching WriteRepId.
                return new RepId(
                    reader.ReadUInt32(),
                    reader.ReadUInt32());
            }

            /// <summary>
            /// Gets the Vcs Monitoring snapshot file for a Cloud Drive workspace if existing.
            /// </summary>
            /// <param name="cloudDriveWk">The Cloud Drive information.</param>
            /// <param name="snapshotFile">The Vcs Monitoring snapshot file.</param>
            /// <returns>true if the file exists; false otherwise.</returns>
            private static bool TryGetSnapshotFile(WorkspaceInfo cloudDriveWk, out string snapshotFile)
            {
                snapshotFile = null;
                string[] files = Directory.GetFiles(
                    WorkspaceConfigFile.GetPlasticWkConfigPath(cloudDriveWk), 
                    UVCS_CONNECTION_SNAPSHOT_FILE_PREFIX + "*");
                // Zero matches and several matches both count as no snapshot, so duplicates make
                // Read return null and Delete do nothing.
                if (files.Length != 1)
                {
                    return false;
                }

                snapshotFile = files[0];

                return true;
            }

            /// Version history
            /// 0: Base version
            /// 1: Added the file stamp of the file containing the fully checked directories
            private const byte VERSION = 1;

            internal const string UVCS_CONNECTION_SNAPSHOT_FILE_PREFIX = "uvcsconnectionsnapshot.";
        }
    }
}
