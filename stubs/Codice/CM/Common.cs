// Stand-in for the maker's Codice.CM.Common library: the workspace and repository data types.
using System;

namespace Codice.CM.Common
{
    public class WorkspaceInfo
    {
        public string Name;
        public string ClientPath;
        public Guid Id;

        public WorkspaceInfo(string name, string clientPath, Guid id)
        {
            Name = name;
            ClientPath = clientPath;
            Id = id;
        }
    }
}
