// Stand-in for the repository server's query language: answers, from the store, the branch and
// changeset queries the views write, "find branch|changeset [on repository '<repository spec>']"
// (also in the plural). With no repository named the query runs on the default one given (the
// workspace's). A repository spec is "name@organization@alias". An unknown repository or another
// query form is an error.
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Codice.CM.Common;

namespace StandInServer
{
    public static class StandInQueries
    {
        public class Result
        {
            public RepositorySpec RepSpec;
            public List<RepObjectInfo> Objects;
        }

        public static Result Find(string query, RepositorySpec defaultRepSpec)
        {
            Match match = QUERY.Match(query ?? string.Empty);

            if (!match.Success)
                throw new CmException("UNSUPPORTED_QUERY", string.Format(
                    "The query '{0}' is not supported; use: find branch|changeset on repository 'name@server'.", query));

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

            if (match.Groups["kind"].Value.ToLowerInvariant() == "changeset")
                return new Result { RepSpec = repSpec, Objects = new List<RepObjectInfo>(
                    StandInRepositories.GetChangesets(repository)) };

            List<BranchInfo> branches = StandInRepositories.GetBranches(repository);

            if (!branches.Exists(b => b.Name == StandInRepositories.MAIN_BRANCH))
                branches.Insert(0, StandInRepositories.GetMainBranch(repository));

            return new Result { RepSpec = repSpec, Objects = new List<RepObjectInfo>(branches) };
        }

        static readonly Regex QUERY = new Regex(
            @"^\s*find\s+(?<kind>branch|changeset)(e?s)?(\s+on\s+repository\s+'(?<rep>[^']*)')?\s*;?\s*$",
            RegexOptions.IgnoreCase);
    }
}
