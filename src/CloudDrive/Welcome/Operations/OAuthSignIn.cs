/*
 * Signs a user in through a browser-based OAuth flow, then works out which organization the app
 * should open. ForWorkspaces opens the browser at an authorization URL keyed by a fresh session
 * id. WaitForLoginValidation then polls the REST API for a token until the session is valid,
 * another error arrives, or Cancel is called. With the token, GetCloudDriveWorkspaces lists the
 * user's cloud servers, stores credentials for each, and picks the first organization that has a
 * workspace share. Each outcome is reported through one INotify call, except a polling exception,
 * which is displayed instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Codice.Utils;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Requests;
using Codice.Client.Common.WebApi.Responses;
using PlasticGui;
using PlasticGui.Configuration.TeamEdition;

namespace CloudDrive.Welcome.Operations
{
    public class OAuthSignIn
    {
        /// <summary>
        /// Receives the outcome of a sign-in; each callback matches one branch of the completion
        /// logic in WaitForLoginValidation or GetCloudDriveWorkspaces.
        /// </summary>
        public interface INotify
        {
            void CreateUGOSubscriptionNeeded(string user, string accessToken, string authAccessToken);
            void CreateWorkspaceNeeded(string user, string organization);
            void SelectOrganizationNeeded(string user, List<string> organizations);
            void Success(string organization);
            void Cancel(string errorMessage);
        }

        public interface IOpenBrowser
        {
            void TryOpen(string url);
        }

        /// <summary>
        /// Default IOpenBrowser, which passes the URL unchanged to OpenBrowser.TryOpen.
        /// </summary>
        public class Browser : IOpenBrowser
        {
            void IOpenBrowser.TryOpen(string url)
            {
                OpenBrowser.TryOpen(url);
            }
        }

        public void ForWorkspaces(
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify,
            CmConnection cmConnection,
            IOpenBrowser browser)
        {
            // Clears any stop flag left by an earlier Cancel, so this sign-in is not aborted by
            // it.
            lock (mSyncLock)
                mbStop = false;

            // The same session id goes into the browser URL and into every GetOAuthToken poll,
            // which links the browser authorization to the polling.
            string sessionId = Guid.NewGuid().ToString();

            // For example, a session id g yields a cloud-server URI ending in
            // api/oauth/unityid/authorize/session/g.
            Uri postBackUrl = PlasticWebApiUris.BuildDefault().
                GetFullUriForCloudServer(
                    string.Empty,
                    "api/oauth/{0}/authorize/session/{1}",
                    "unityid", sessionId);

            browser.TryOpen(postBackUrl.AbsoluteUri);

            WaitForLoginValidation(
                restApi,
                sessionId,
                progressControls,
                notify,
                string.Empty,
                new SaveConfiguration(),
                cmConnection);
        }

        /// <summary>
        /// May be called from another thread. The polling loop only reads the flag after a poll
        /// returns InvalidSessionId, so it stops at its next pass. The completion delegate then
        /// reports Cancel.
        /// </summary>
        public void Cancel()
        {
            lock (mSyncLock)
            {
                mbStop = true;
            }
        }

        void WaitForLoginValidation(
            IPlasticWebRestApi restApi,
            string sessionId,
            IProgressControls progressControls,
            INotify notify,
            string cloudServer,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForValidation));

            OAuthTokenResponse response = null;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                delegate
                {
                    while (true)
                    {
                        response = restApi.GetOAuthToken(cloudServer, sessionId);

                        // loop until a response other than an invalid session is received, the user
                        // completes the validation or the user cancels
                        if (response.Error == null ||
                            response.Error.ErrorCode != "InvalidSessionId")
                            break;

                        // Monitor.Wait releases mSyncLock while it sleeps for up to
                        // CHECK_INTERVAL_MS, so Cancel can take the lock in the meantime. It
                        // returns true only when pulsed, and the loop breaks then only if stop is
                        // set; otherwise it polls again.
                        lock (mSyncLock)
                        {
                            // coverity[LOCK]
                            if (mbStop)
                                break;

                            if (Monitor.Wait(mSyncLock, CHECK_INTERVAL_MS) && mbStop)
                                // coverity[UNLOCK]
                                break;
                        }
                    }
                },
                delegate
                {
                    progressControls.HideProgress();

                    // Cancellation is checked first, so a cancelled sign-in reports Cancel with an
                    // empty message, even if the last poll failed or still held an
                    // InvalidSessionId error.
                    lock (mSyncLock)
                    {
                        if (mbStop)
                        {
                            notify.Cancel(string.Empty);
                            return;
                        }
                    }

                    if (waiter.Exception != null)
                    {
                        // Exceptions from polling are shown directly, and no INotify method is
                        // called.
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (response.Error != null)
                    {
                        // Any error other than InvalidSessionId ends the flow with that error's
                        // message.
                        notify.Cancel(response.Error.Message);
                        return;
                    }

                    GetCloudDriveWorkspaces(
                        response,
                        restApi,
                        progressControls,
                        notify,
                        saveConfiguration,
                        cmConnection);
                });
        }

        static void GetCloudDriveWorkspaces(
            OAuthTokenResponse oAuthTokenResponse,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            INotify notify,
            ISaveConfiguration saveConfiguration,
            CmConnection cmConnection)
        {
            string progressText = PlasticLocalization.GetString(
                PlasticLocalization.Name.GettingWorkspacesProgress);

            progressControls.ShowProgress(progressText);

            OrganizationsResponse response = null;
            string defaultOrganization = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    response = GetUserOrganizations(
                        oAuthTokenResponse.User,
                        oAuthTokenResponse.AccessToken,
                        restApi);

                    // These early returns leave defaultOrganization null, so the completion
                    // delegate falls through to the error or empty-organization branches.
                    if (response.Error != null)
                        return;

                    if (response.Organizations.Count == 0)
                        return;

                    // Profiles and tokens are stored for every cloud server whenever the user has
                    // at least one organization, whether or not a workspace is found afterwards.
                    SaveAuthenticationInfoForCloudServers(
                        oAuthTokenResponse.User, oAuthTokenResponse.AccessToken,
                        response.CloudServers, saveConfiguration);

                    // Changing progressText here means the third delegate, which reads it, shows
                    // the new message whenever it runs afterwards.
                    progressText = PlasticLocalization.GetString(
                        PlasticLocalization.Name.GettingCloudDriveWorkspacesProgress);

                    if (TryGetFirstOrganizationWithCloudWorkspace(
                        response.CloudServers, cmConnection,
                        out string defaultServer, out defaultOrganization))
                    {
                        // Only the server holding a workspace share becomes the client
                        // configuration default.
                        saveConfiguration.WriteToClientConf(
                            defaultServer, oAuthTokenResponse.User);
                    }
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Cancel(waiter.Exception.Message);
                        return;
                    }

                    // This is checked before the organization count, so a found workspace means
                    // success even when the user has several organizations.
                    if (defaultOrganization != null)
                    {
                        notify.Success(defaultOrganization);
                        return;
                    }

                    if (response.Error != null)
                    {
                        notify.Cancel(response.Error.Message);
                        return;
                    }

                    // Once no workspace has been found, the count decides: 0 asks for a
                    // subscription, more than 1 asks the user to choose, and exactly 1 asks to
                    // create a workspace there. For example, organizations [a, b] with no shares
                    // lead to SelectOrganizationNeeded(user, [a, b]).
                    if (response.Organizations.Count == 0)
                    {
                        notify.CreateUGOSubscriptionNeeded(
                            oAuthTokenResponse.User,
                            oAuthTokenResponse.AccessToken,
                            oAuthTokenResponse.AuthAccessToken);
                        return;
                    }

                    if (response.Organizations.Count > 1)
                    {
                        notify.SelectOrganizationNeeded(
                            oAuthTokenResponse.User, response.Organizations);
                        return;
                    }

                    notify.CreateWorkspaceNeeded(
                        oAuthTokenResponse.User, response.Organizations[0]);
                },
                delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Sets a token built from the user and access token for the single GetCloudServers call.
        /// The finally block clears it even when the call throws, so restApi does not keep these
        /// credentials afterwards.
        /// </summary>
        static OrganizationsResponse GetUserOrganizations(
            string user, string accessToken, IPlasticWebRestApi restApi)
        {
            try
            {
                restApi.SetToken(BuildWebApiToken.FromUserPassword(user, accessToken));
                return restApi.GetCloudServers();
            }
            finally
            {
                restApi.SetToken(null);
            }
        }

        /// <summary>
        /// Walks cloudServers in list order and stops at the first server where the calling user
        /// has at least one workspace share; the organization is parsed from that server string.
        /// Returns false with both outs null when no server has shares or the list is empty.
        /// </summary>
        static bool TryGetFirstOrganizationWithCloudWorkspace(
            List<string> cloudServers,
            CmConnection cmConnection,
            out string defaultServer,
            out string defaultOrganization)
        {
            defaultServer = null;
            defaultOrganization = null;

            foreach (string cloudServer in cloudServers)
            {
                if (cmConnection.GetCloudWorkspaceHandler(cloudServer)
                    .GetWorkspaceSharesForCallingUser().Count == 0)
                    continue;

                PlasticPipe.PlasticServer plasticServer =
                    cmConnection.GetBuildPlasticServer().FromString(cloudServer);

                defaultServer = cloudServer;
                defaultOrganization = plasticServer.Organization;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one profile entry and one token entry per cloud server; an empty list writes
        /// nothing.
        /// </summary>
        static void SaveAuthenticationInfoForCloudServers(
            string user, string accessToken,
            IList<string> cloudServers,
            ISaveConfiguration saveConfiguration)
        {
            foreach (string cloudServer in cloudServers)
            {
                saveConfiguration.WriteToProfilesConf(
                    cloudServer, user);

                saveConfiguration.WriteToTokensConf(
                    cloudServer, user, accessToken);
            }
        }

        /// <summary>
        /// Guards mbStop, which Cancel writes while the polling loop and the completion delegate
        /// read it; it is also the monitor the loop waits on.
        /// </summary>
        object mSyncLock = new object();

        const int CHECK_INTERVAL_MS = 1000;

        bool mbStop;
    }
}
