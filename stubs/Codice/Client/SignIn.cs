// Stand-in for the maker's Codice.Client.Common.Authentication sign-in operations: the servers'
// auth providers, browser (OAuth) sign-in and the cloud organizations of a user, done against the
// stand-in store (stubs/StandInServer/Accounts.cs) through the web services client.
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using Codice.CM.Common;
using PlasticGui;
using StandInServer;

namespace Codice.Client.Common.Authentication
{
    public class AuthProvider
    {
        public enum ProviderType { SignInToServer, AZUREDEVOPS, GITHUB, CLOUD, GOOGLE, EMAIL }

        public ProviderType Type;
        public string Server;
        public string ProviderName;

        /// <summary>
        /// The page the browser opens to sign in with this provider, for one sign-in request.
        /// </summary>
        public string AuthorizePage;
    }

    /// <summary>
    /// What an on-premises server says about its sign-in: the names of its auth providers.
    /// </summary>
    public interface IGetOnPremSignInInfo
    {
        List<string> GetAuthProviderNames(string server);
    }

    public interface IGetAuthProviders
    {
        List<AuthProvider> Get();
    }

    public static class GetAuthProviders
    {
        public class GetOnPremSignInInfo : IGetOnPremSignInInfo
        {
            /// <summary>
            /// The providers servers.txt lists for the server; an unknown server is an error.
            /// </summary>
            public List<string> GetAuthProviderNames(string server)
            {
                StandInAccounts.Server known = StandInAccounts.FindServer(server);

                if (known == null)
                    throw new Exception(string.Format("The server '{0}' is not available.", server));

                return known.AuthProviders;
            }
        }

        /// <summary>
        /// Sign-in with a Unity ID, on the cloud when the server is empty.
        /// </summary>
        public static AuthProvider GetUnityIdAuthProvider(string server, Guid requestId)
        {
            return Build(server, requestId, AuthProvider.ProviderType.CLOUD, UNITY_ID);
        }

        public static IGetAuthProviders Build(
            string server,
            Guid requestId,
            SEIDWorkingMode mode,
            IPlasticWebRestApi restApi,
            IGetOnPremSignInInfo signInInfo)
        {
            return new OnPremAuthProviders(server, requestId, signInInfo);
        }

        /// <summary>
        /// A provider named in the store ("GitHub", "Google", "Email", ...) is of the type with
        /// that name, ignoring case; a name of no type is left out.
        /// </summary>
        class OnPremAuthProviders : IGetAuthProviders
        {
            internal OnPremAuthProviders(string server, Guid requestId, IGetOnPremSignInInfo signInInfo)
            {
                mServer = server;
                mRequestId = requestId;
                mSignInInfo = signInInfo;
            }

            public List<AuthProvider> Get()
            {
                List<AuthProvider> result = new List<AuthProvider>();

                foreach (string name in mSignInInfo.GetAuthProviderNames(mServer))
                {
                    if (Enum.TryParse(name, true, out AuthProvider.ProviderType type))
                        result.Add(Build(mServer, mRequestId, type, name));
                }

                return result;
            }

            readonly string mServer;
            readonly Guid mRequestId;
            readonly IGetOnPremSignInInfo mSignInInfo;
        }

        static AuthProvider Build(string server, Guid requestId, AuthProvider.ProviderType type, string name)
        {
            return new AuthProvider
            {
                Type = type,
                Server = server,
                ProviderName = name,
                AuthorizePage = StandInAccounts.GetAuthorizePage(server, name, requestId.ToString())
            };
        }

        const string UNITY_ID = "unityid";
    }

    public interface IGetCredentialsFromState
    {
        /// <summary>
        /// The credentials the sign-in request ended with, or null while it waits.
        /// </summary>
        Credentials Get();
    }

    public static class GetCredentialsFromState
    {
        public static IGetCredentialsFromState Build(
            string server, Guid requestId, SEIDWorkingMode mode, IPlasticWebRestApi restApi)
        {
            return new FromSession(server, requestId.ToString(), mode, restApi);
        }

        class FromSession : IGetCredentialsFromState
        {
            internal FromSession(string server, string sessionId, SEIDWorkingMode mode, IPlasticWebRestApi restApi)
            {
                mServer = server;
                mSessionId = sessionId;
                mMode = mode;
                mRestApi = restApi;
            }

            public Credentials Get()
            {
                OAuthTokenResponse response = mRestApi.GetOAuthToken(mServer, mSessionId);

                if (response.Error != null && response.Error.ErrorCode == INVALID_SESSION_ID)
                    return null;

                if (response.Error != null)
                    throw new Exception(response.Error.Message);

                return new Credentials(new SEID(response.User, false, response.AccessToken), mMode);
            }

            readonly string mServer;
            readonly string mSessionId;
            readonly SEIDWorkingMode mMode;
            readonly IPlasticWebRestApi mRestApi;

            const string INVALID_SESSION_ID = "InvalidSessionId";
        }
    }

    /// <summary>
    /// Browser sign-in: the browser opens the provider's authorize page, then the sign-in request
    /// is polled until it has credentials, fails or is cancelled.
    /// </summary>
    public class OAuthSignIn
    {
        public interface INotify
        {
            void SignedInForCloud(string authProviderName, Credentials credentials);
            void SignedInForOnPremise(string server, string proxy, Credentials credentials);
            void Cancel(string errorMessage);
        }

        public interface IOpenBrowser
        {
            void TryOpen(string url);
        }

        /// <summary>
        /// The browser stand-in: it loads the page from the stand-in server in-process (the
        /// page's host is not on any network), which signs the request in.
        /// </summary>
        public class Browser : IOpenBrowser
        {
            public void TryOpen(string url)
            {
                StandInAccounts.OpenPage(url);
            }
        }

        public void SignInForProviderInThreadWaiter(
            AuthProvider provider,
            string proxy,
            IAuthenticationProgressControls progressControls,
            INotify notify,
            IOpenBrowser browser,
            IGetCredentialsFromState getCredentialsFromState)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForValidation));

            browser.TryOpen(provider.AuthorizePage);

            Credentials credentials = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    while ((credentials = getCredentialsFromState.Get()) == null)
                    {
                        lock (mLock)
                        {
                            if (mbCancelled || (Monitor.Wait(mLock, CHECK_INTERVAL_MS) && mbCancelled))
                                return;
                        }
                    }
                },
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Cancel(waiter.Exception.Message);
                        return;
                    }

                    if (credentials == null)
                    {
                        notify.Cancel(string.Empty);
                        return;
                    }

                    if (string.IsNullOrEmpty(provider.Server))
                    {
                        notify.SignedInForCloud(provider.ProviderName, credentials);
                        return;
                    }

                    notify.SignedInForOnPremise(provider.Server, proxy, credentials);
                });
        }

        public void Cancel()
        {
            lock (mLock)
            {
                mbCancelled = true;
                Monitor.PulseAll(mLock);
            }
        }

        readonly object mLock = new object();
        bool mbCancelled;

        const int CHECK_INTERVAL_MS = 500;
    }

    public static class GetCloudOrganizations
    {
        public interface INotify
        {
            void CloudOrganizationsRetrieved(List<string> cloudOrganizations);
            void Error(ErrorResponse.ErrorFields error);
        }

        /// <summary>
        /// Asks the web services for the user's cloud organizations, on a background thread, and
        /// reports them (or the error) on the UI thread.
        /// </summary>
        public static void GetOrganizationsInThreadWaiter(
            string user,
            string password,
            IAuthenticationProgressControls progressControls,
            INotify notify,
            IPlasticWebRestApi restApi,
            CmConnection cmConnection)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));

            OrganizationsResponse response = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    try
                    {
                        restApi.SetToken(BuildWebApiToken.FromUserPassword(user, password));
                        response = restApi.GetCloudServers();
                    }
                    finally
                    {
                        restApi.SetToken(null);
                    }
                },
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(new ErrorResponse.ErrorFields { Message = waiter.Exception.Message });
                        return;
                    }

                    if (response.Error != null)
                    {
                        notify.Error(response.Error);
                        return;
                    }

                    notify.CloudOrganizationsRetrieved(response.Organizations);
                });
        }
    }
}
