// Stand-in for the maker's Codice.Client.Common.WebApi: the web services client, answered by the
// stand-in store (stubs/StandInServer).
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.WebApi.Responses;
using StandInServer;

namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
        NewVersionResponse GetLastVersion();
        OAuthTokenResponse GetOAuthToken(string server, string sessionId);
        void SetToken(WebApiToken token);
        OrganizationsResponse GetCloudServers();
    }

    /// <summary>
    /// Who the web services' calls are made for.
    /// </summary>
    public class WebApiToken
    {
        public string User;
        public string Password;
    }

    public static class BuildWebApiToken
    {
        public static WebApiToken FromUserPassword(string user, string password)
        {
            return new WebApiToken { User = user, Password = password };
        }
    }

    public class PlasticWebRestApi : IPlasticWebRestApi
    {
        /// <summary>
        /// The newest version the store offers (newversion.txt), or null when it offers none.
        /// </summary>
        public NewVersionResponse GetLastVersion()
        {
            string file = StandInStore.GetPath(NEW_VERSION_FILE);
            if (!File.Exists(file))
                return null;

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }

            if (!values.TryGetValue("version", out string version) || version.Length == 0)
                return null;

            return new NewVersionResponse
            {
                Version = version,
                DownloadLink = Get(values, "link"),
                ReleaseNotes = Get(values, "text").Replace("\\n", "\n"),
                ReleaseDate = Get(values, "date"),
                ReleaseNotesLink = Get(values, "noteslink")
            };
        }

        /// <summary>
        /// The result of a browser sign-in session: an "InvalidSessionId" error while it waits,
        /// then the user it signed in as and an access token.
        /// </summary>
        public OAuthTokenResponse GetOAuthToken(string server, string sessionId)
        {
            string user = StandInAccounts.GetSessionUser(sessionId);

            if (user == null)
            {
                return new OAuthTokenResponse
                {
                    Error = new ErrorResponse.ErrorFields
                    {
                        ErrorCode = "InvalidSessionId",
                        Message = "The sign-in session is not validated yet."
                    }
                };
            }

            return new OAuthTokenResponse { User = user, AccessToken = Guid.NewGuid().ToString("N") };
        }

        public void SetToken(WebApiToken token)
        {
            mToken = token;
        }

        /// <summary>
        /// The cloud organizations of the token's user; a "UserNotFound" error
        /// when the store doesn't know the user.
        /// </summary>
        public OrganizationsResponse GetCloudServers()
        {
            string user = StandInAccounts.FindUser(mToken?.User);

            if (user == null)
            {
                return new OrganizationsResponse
                {
                    Error = new ErrorResponse.ErrorFields
                    {
                        ErrorCode = "UserNotFound",
                        Message = string.Format("The user '{0}' does not exist.", mToken?.User)
                    }
                };
            }

            return new OrganizationsResponse { Organizations = StandInAccounts.GetOrganizations(user) };
        }

        static string Get(Dictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out string value) ? value : string.Empty;
        }

        WebApiToken mToken;

        const string NEW_VERSION_FILE = "newversion.txt";
    }
}

namespace Codice.Client.Common.WebApi.Responses
{
    public class NewVersionResponse
    {
        public string Version { get; set; }
        public string DownloadLink { get; set; }
        public string ReleaseNotes { get; set; }
        public string ReleaseDate { get; set; }
        public string ReleaseNotesLink { get; set; }
    }

    public class ErrorResponse
    {
        public class ErrorFields
        {
            public string ErrorCode;
            public string Message;
        }
    }

    public class OAuthTokenResponse
    {
        public string User;
        public string AccessToken;
        public ErrorResponse.ErrorFields Error;
    }

    public class OrganizationsResponse
    {
        public List<string> Organizations = new List<string>();
        public ErrorResponse.ErrorFields Error;
    }
}
