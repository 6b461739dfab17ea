// Stand-in for the maker's Codice.Client.Common.WebApi: the web services and Unity services
// clients, answered by the stand-in store (stubs/StandInServer).
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.WebApi.Requests;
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
        string GetDefaultCloudAlias();
        AvailableRegionsResponse GetDatacenters();
        IsValidOrganizationNameResponse IsValidOrganization(string organizationName);
    }

    /// <summary>
    /// The Unity services: a Unity token for a sign-in, the user's Unity organizations and the
    /// subscriptions that create cloud organizations.
    /// </summary>
    public interface IUnityServicesRestApi
    {
        UnityJWTTokenResponse CreateUnityJWTToken(UnityJWTTokenRequest request);
        UnityOrganizationsResponse GetUnityOrganizations(string unityJWTToken);
        void CreateSubscription(string unityJWTToken, string unityOrganizationGenesisId,
            CreateUnitySubscriptionRequest request);
    }

    /// <summary>
    /// Builds the web services' addresses.
    /// </summary>
    public class PlasticWebApiUris
    {
        public static PlasticWebApiUris BuildDefault()
        {
            return new PlasticWebApiUris();
        }

        /// <summary>
        /// The address of a page of a server's web services (empty: the cloud's).
        /// </summary>
        public Uri GetFullUriForCloudServer(string server, string relativeUriFormat, params object[] args)
        {
            return new Uri(StandInAccounts.GetWebAddress(server) + "/" + string.Format(relativeUriFormat, args));
        }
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

    public class PlasticWebRestApi : IPlasticWebRestApi, IUnityServicesRestApi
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
                ReleaseNotesLink = Get(values, "noteslink"),
                Package = Get(values, "package")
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

            return new OAuthTokenResponse
            {
                User = user,
                AccessToken = StandInAccounts.IssueToken(user),
                AuthAccessToken = StandInAccounts.IssueToken(user)
            };
        }

        public void SetToken(WebApiToken token)
        {
            mToken = token;
        }

        /// <summary>
        /// The cloud organizations of the token's user and the servers of those available; a
        /// "UserNotFound" error when the store doesn't know the user.
        /// </summary>
        public OrganizationsResponse GetCloudServers()
        {
            ErrorResponse.ErrorFields error = CheckUser(out string user);
            if (error != null)
                return new OrganizationsResponse { Error = error };

            List<string> organizations = StandInAccounts.GetOrganizations(user);
            return new OrganizationsResponse
            {
                Organizations = organizations,
                CloudServers = organizations.ConvertAll(StandInAccounts.GetCloudServer)
                    .FindAll(server => StandInAccounts.FindServer(server) != null)
            };
        }

        public string GetDefaultCloudAlias()
        {
            return StandInAccounts.CLOUD_ALIAS;
        }

        /// <summary>
        /// The datacenters of datacenters.txt, the first one the default; for a known user only.
        /// </summary>
        public AvailableRegionsResponse GetDatacenters()
        {
            ErrorResponse.ErrorFields error = CheckUser(out string user);
            if (error != null)
                return new AvailableRegionsResponse { Error = error };

            return new AvailableRegionsResponse
            {
                RegionDetails = StandInAccounts.GetDatacenters().ConvertAll(
                    d => new AvailableRegion { Name = d[0], Description = d.Length > 1 ? d[1] : d[0] })
            };
        }

        /// <summary>
        /// A name that an organization already has, or that is no valid server name, is refused:
        /// the flag is false and the error tells why.
        /// </summary>
        public IsValidOrganizationNameResponse IsValidOrganization(string organizationName)
        {
            ErrorResponse.ErrorFields error = CheckUser(out string user);

            if (error == null && StandInAccounts.OrganizationExists(organizationName))
                error = new ErrorResponse.ErrorFields
                {
                    ErrorCode = "OrganizationAlreadyExists",
                    Message = string.Format("The organization '{0}' already exists.", organizationName)
                };

            if (error == null && !StandInAccounts.IsValidOrganizationName(organizationName))
                error = new ErrorResponse.ErrorFields
                {
                    ErrorCode = "InvalidOrganizationName",
                    Message = "Use only letters, digits, '-' and '_'."
                };

            return new IsValidOrganizationNameResponse { IsValidOrganizationName = error == null, Error = error };
        }

        public UnityJWTTokenResponse CreateUnityJWTToken(UnityJWTTokenRequest request)
        {
            return new UnityJWTTokenResponse
            {
                Token = StandInAccounts.IssueToken(StandInAccounts.GetTokenUser(request.Token))
            };
        }

        /// <summary>
        /// The Unity organizations of unityorganizations.txt.
        /// </summary>
        public UnityOrganizationsResponse GetUnityOrganizations(string unityJWTToken)
        {
            StandInAccounts.GetTokenUser(unityJWTToken);

            return new UnityOrganizationsResponse
            {
                Organizations = StandInAccounts.GetUnityOrganizations().ConvertAll(
                    o => new UnityOrganizationsResponse.Organization { Name = o[0], GenesisId = o.Length > 1 ? o[1] : o[0] })
            };
        }

        /// <summary>
        /// Creates the cloud organization, with the token's user as its member.
        /// </summary>
        public void CreateSubscription(string unityJWTToken, string unityOrganizationGenesisId,
            CreateUnitySubscriptionRequest request)
        {
            StandInAccounts.CreateOrganization(
                request.UVCSOrganizationName, request.UVCSDatacenter, StandInAccounts.GetTokenUser(unityJWTToken));
        }

        /// <summary>
        /// The user of the token set for the calls, or the "UserNotFound" error.
        /// </summary>
        ErrorResponse.ErrorFields CheckUser(out string user)
        {
            user = StandInAccounts.FindUser(mToken?.User);

            if (user != null)
                return null;

            return new ErrorResponse.ErrorFields
            {
                ErrorCode = "UserNotFound",
                Message = string.Format("The user '{0}' does not exist.", mToken?.User)
            };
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
        /// <summary>
        /// The stand-in's upgrade package: a file in the store, by its path inside the store.
        /// </summary>
        public string Package { get; set; }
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
        public string AuthAccessToken;
        public ErrorResponse.ErrorFields Error;
    }

    public class OrganizationsResponse
    {
        public List<string> Organizations = new List<string>();
        public List<string> CloudServers = new List<string>();
        public ErrorResponse.ErrorFields Error;
    }

    public class AvailableRegion
    {
        public string Name;
        public string Description;
    }

    public class AvailableRegionsResponse
    {
        public List<AvailableRegion> RegionDetails = new List<AvailableRegion>();
        public int DefaultRegionIndex;
        public ErrorResponse.ErrorFields Error;
    }

    public class IsValidOrganizationNameResponse
    {
        public bool IsValidOrganizationName;
        public ErrorResponse.ErrorFields Error;
    }

    public class UnityJWTTokenResponse
    {
        public string Token;
    }

    public class UnityOrganizationsResponse
    {
        public class Organization
        {
            public string Name;
            public string GenesisId;
        }

        public List<Organization> Organizations = new List<Organization>();
    }
}

namespace Codice.Client.Common.WebApi.Requests
{
    public class UnityJWTTokenRequest
    {
        public string Token;
    }

    public class CreateUnitySubscriptionRequest
    {
        public bool IsUGOSubscription;
        public string UVCSOrganizationName;
        public string UVCSDatacenter;
    }
}
