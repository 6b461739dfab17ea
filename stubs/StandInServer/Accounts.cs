// Stand-in for the servers' account services: the part of the store (see StandInStore.cs for the
// layout) that signs users in. Users are the names of users.txt (an email for a cloud user); the
// store keeps no passwords, so none is checked. A user's cloud organizations are those of
// organizations.txt that list the user among their members, each served as
// "<organization>@cloud", which is available when the organization has its folder in the store.
// The on-premises servers are the lines of servers.txt. Browser sign-in:
// the browser stand-in hands the authorize page's address to OpenPage, and the session it names
// is then signed in as the first user of users.txt; sessions and the tokens issued for them are
// kept in memory. Subscriptions create cloud organizations in organizations.txt; the Unity
// organizations and the datacenters are read from their files.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace StandInServer
{
    public static class StandInAccounts
    {
        public const string CLOUD_ALIAS = "cloud";

        public class Server
        {
            public string Address;
            public string WorkingMode;
            public string Version;
            public List<string> AuthProviders = new List<string>();
        }

        /// <summary>
        /// The user's name as users.txt writes it, or null when the store doesn't know the user.
        /// </summary>
        public static string FindUser(string name)
        {
            StandInUsers.Member user = StandInUsers.GetUsers().Find(
                m => string.Equals(m.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
            return user?.Name;
        }

        /// <summary>
        /// The cloud organizations whose members include the user, in the order of the file.
        /// </summary>
        public static List<string> GetOrganizations(string user)
        {
            List<string> result = new List<string>();

            foreach (string[] record in StandInStore.ReadRecords(ORGANIZATIONS_FILE))
            {
                if (record.Length < 3)
                    continue;

                foreach (string member in record[2].Split(','))
                {
                    if (string.Equals(member.Trim(), user, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add(record[0]);
                        break;
                    }
                }
            }

            return result;
        }

        public static string GetCloudServer(string organization)
        {
            return organization + "@" + CLOUD_ALIAS;
        }

        /// <summary>
        /// The server as servers.txt lists it (address compared ignoring case, and a leading
        /// "ssl://" ignored); a cloud server "<organization>@cloud" whose organization has its
        /// folder in the store, signing in by email; else null: the store doesn't know it.
        /// </summary>
        public static Server FindServer(string address)
        {
            string wanted = StripSsl(address?.Trim());
            Server result = GetServers().Find(
                s => string.Equals(StripSsl(s.Address), wanted, StringComparison.OrdinalIgnoreCase));

            if (result != null || wanted == null || !wanted.EndsWith("@" + CLOUD_ALIAS, StringComparison.OrdinalIgnoreCase))
                return result;

            if (!StandInRepositories.OrganizationExists(wanted.Substring(0, wanted.Length - CLOUD_ALIAS.Length - 1)))
                return null;

            return new Server { Address = wanted, WorkingMode = CLOUD_WORKING_MODE };
        }

        /// <summary>
        /// servers.txt: address (host:port), working mode, version, auth providers
        /// (comma-separated, for the browser sign-in modes).
        /// </summary>
        public static List<Server> GetServers()
        {
            List<Server> result = new List<Server>();

            foreach (string[] record in StandInStore.ReadRecords(SERVERS_FILE))
            {
                Server server = new Server
                {
                    Address = record[0].Trim(),
                    WorkingMode = record.Length > 1 ? record[1].Trim() : string.Empty,
                    Version = record.Length > 2 ? record[2].Trim() : string.Empty
                };

                if (record.Length > 3)
                {
                    foreach (string provider in record[3].Split(',', StringSplitOptions.RemoveEmptyEntries))
                        server.AuthProviders.Add(provider.Trim());
                }

                result.Add(server);
            }

            return result;
        }

        /// <summary>
        /// The address of a provider's authorize page for a sign-in session on a server (empty:
        /// the cloud).
        /// </summary>
        public static string GetAuthorizePage(string server, string provider, string sessionId)
        {
            return string.Format("{0}/api/oauth/{1}/authorize/session/{2}",
                GetWebAddress(server), Uri.EscapeDataString(provider), sessionId);
        }

        /// <summary>
        /// What the server does when a browser opens one of its pages: an authorize page signs its
        /// session in as the first user of users.txt (with a new access token); a store with no
        /// users leaves it waiting. Other pages do nothing.
        /// </summary>
        public static void OpenPage(string url)
        {
            Match match = AUTHORIZE_PAGE.Match(url ?? string.Empty);
            if (!match.Success)
                return;

            List<StandInUsers.Member> users = StandInUsers.GetUsers();
            if (users.Count == 0)
                return;

            mSignedInSessions[match.Groups[1].Value] = users[0].Name;
        }

        public static bool IsStandInPage(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                uri.Host.EndsWith(WEB_DOMAIN, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The user a browser sign-in session signed in as, or null while the session waits.
        /// </summary>
        public static string GetSessionUser(string sessionId)
        {
            return mSignedInSessions.TryGetValue(sessionId, out string user) ? user : null;
        }

        /// <summary>
        /// A new access token for the user; tokens are kept in memory.
        /// </summary>
        public static string IssueToken(string user)
        {
            string token = Guid.NewGuid().ToString("N");
            mTokens[token] = user;
            return token;
        }

        /// <summary>
        /// The user a token was issued for; an unknown token is an error.
        /// </summary>
        public static string GetTokenUser(string token)
        {
            if (token != null && mTokens.TryGetValue(token, out string user))
                return user;

            throw new Exception("The token is not valid.");
        }

        /// <summary>
        /// datacenters.txt: name, description.
        /// </summary>
        public static List<string[]> GetDatacenters()
        {
            return StandInStore.ReadRecords(DATACENTERS_FILE);
        }

        /// <summary>
        /// unityorganizations.txt: name, id.
        /// </summary>
        public static List<string[]> GetUnityOrganizations()
        {
            return StandInStore.ReadRecords(UNITY_ORGANIZATIONS_FILE);
        }

        /// <summary>
        /// An organization of organizations.txt or with its folder in the store, ignoring case.
        /// </summary>
        public static bool OrganizationExists(string name)
        {
            return StandInStore.ReadRecords(ORGANIZATIONS_FILE).Exists(
                r => string.Equals(r[0], name, StringComparison.OrdinalIgnoreCase)) ||
                StandInRepositories.OrganizationExists(name);
        }

        public static bool IsValidOrganizationName(string name)
        {
            return ORGANIZATION_NAME.IsMatch(name ?? string.Empty);
        }

        /// <summary>
        /// Adds the organization to organizations.txt, with the user as its member, and makes
        /// its folder, which makes its server available.
        /// </summary>
        public static void CreateOrganization(string name, string datacenter, string user)
        {
            List<string[]> records = StandInStore.ReadRecords(ORGANIZATIONS_FILE);
            records.Add(new[] { name, datacenter, user });
            StandInStore.WriteRecords(records, ORGANIZATIONS_FILE);

            System.IO.Directory.CreateDirectory(StandInStore.GetPath("organizations", name));
        }

        public static string GetWebAddress(string server)
        {
            string host = string.IsNullOrEmpty(server) ? CLOUD_ALIAS : StripSsl(server);
            int port = host.LastIndexOf(':');
            if (port > 0)
                host = host.Substring(0, port);

            return "https://" + host.Replace('@', '.') + WEB_DOMAIN;
        }

        static string StripSsl(string address)
        {
            const string SSL_PREFIX = "ssl://";

            if (address != null && address.StartsWith(SSL_PREFIX, StringComparison.OrdinalIgnoreCase))
                return address.Substring(SSL_PREFIX.Length);

            return address;
        }

        static readonly ConcurrentDictionary<string, string> mSignedInSessions =
            new ConcurrentDictionary<string, string>();

        static readonly ConcurrentDictionary<string, string> mTokens =
            new ConcurrentDictionary<string, string>();

        static readonly Regex ORGANIZATION_NAME = new Regex("^[A-Za-z0-9_-]+$");
        static readonly Regex AUTHORIZE_PAGE = new Regex("/api/oauth/[^/]+/authorize/session/([^/?#]+)");

        // The stand-in's web pages are never fetched over the network; .invalid never resolves.
        const string WEB_DOMAIN = ".standin.invalid";
        const string CLOUD_WORKING_MODE = "EMAIL";
        const string ORGANIZATIONS_FILE = "organizations.txt";
        const string SERVERS_FILE = "servers.txt";
        const string DATACENTERS_FILE = "datacenters.txt";
        const string UNITY_ORGANIZATIONS_FILE = "unityorganizations.txt";
    }
}
