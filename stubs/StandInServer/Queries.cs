// Stand-in for the repository server's query language: answers, from the store, the branch
// query the program writes, "find branch [on repository '<repository spec>']". With no
// repository named the query runs on the default one given (the workspace's). A repository spec
// is "name@organization@alias". An unknown repository or another query form is an error.
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Codice.CM.Common;

namespace StandInServer
{
    public static class StandInQueries
    {
        public class BranchesResult
        {
            public RepositorySpec RepSpec;
            public List<BranchInfo> Branches;
        }

        public static BranchesResult FindBranches(string query, RepositorySpec defaultRepSpec)
        {
            Match match = BRANCH_QUERY.Match(query ?? string.Empty);

            if (!match.Success)
                throw new CmException("UNSUPPORTED_QUERY", string.Format(
                    "The query '{0}' is not supported; use: find branch on repository 'name@server'.", query));

            RepositorySpec repSpec = match.Groups["rep"].Success ?
                new SpecGenerator().GenRepositorySpec(false, match.Groups["rep"].Value, null) :
                defaultRepSpec;

            string organization = repSpec == null ? null :
                ServerOrganizationParser.GetOrganizationFromServer(repSpec.Server);

            StandInRepositories.Repository repository = organization == null ? null :
                StandInRepositories.FindByName(organization, repSpec.Name);

            if (repository == null)
                throw new CmException("REPOSITORY_NOT_FOUND", string.Format(
                    "The repository '{0}' does not exist.",
                    match.Groups["rep"].Success ? match.Groups["rep"].Value : (object)repSpec));

            List<BranchInfo> branches = StandInRepositories.GetBranches(repository);

            if (!branches.Exists(b => b.Name == StandInRepositories.MAIN_BRANCH))
                branches.Insert(0, StandInRepositories.GetMainBranch(repository));

            return new BranchesResult { RepSpec = repSpec, Branches = branches };
        }

        static readonly Regex BRANCH_QUERY = new Regex(
            @"^\s*find\s+branch(es)?(\s+on\s+repository\s+'(?<rep>[^']*)')?\s*;?\s*$",
            RegexOptions.IgnoreCase);
    }
}
