/*
 * Gathers the data the subscription panel needs before it appears. On the waiter's thread it
 * exchanges the sign-in token for a Unity JWT, loads the user's Unity organizations and sorts
 * them, fetches the available datacenters, and proposes an organization name the server accepts.
 * The after-operation delegate hides progress and calls Error on an exception or a datacenter
 * error. Otherwise it calls Success with the token, organizations, proposed name, regions and
 * default region index. progressText changes on the thread and is shown by the update delegate.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Requests;
using Codice.Client.Common.WebApi.Responses;
using Codice.CM.Common;
using Codice.CM.Interfaces;

using PlasticGui;

namespace CloudDrive.Welcome.Operations
{
    internal static class FillCreateUGOSubscriptionPanel
    {
        internal interface INotify
        {
            /// <summary>
            /// defaultDatacenter is an index into datacenters, passed on as the server returned it.
            /// </summary>
            void Success(
                string unityJWTToken,
                List<UnityOrganizationsResponse.Organization> unityOrganizations,
                string proposedOrganizationName,
                List<AvailableRegion> datacenters,
                int defaultDatacenter);

            void Error(string message);
        }

        internal static void Run(
            string user,
            string accessToken,
            string authAccessToken,
            IPlasticWebRestApi plasticWebRestApi,
            IUnityServicesRestApi unityServicesRestApi,
            IProgressControls progressControls,
            INotify notify)
        {
            string progressText = "Getting Unity organizations ...";
            progressControls.ShowProgress(progressText);

            UnityJWTTokenResponse unityJWTTokenResponse = null;
            UnityOrganizationsResponse unityOrganizationsResponse = null;
            AvailableRegionsResponse datacentersResponse = null;
            string proposedOrganizationName = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The JWT obtained here is used for the organizations request and is also
                    // handed to the panel for the later subscription call.
                    var request = new UnityJWTTokenRequest();
                    request.Token = authAccessToken;

                    unityJWTTokenResponse = unityServicesRestApi.CreateUnityJWTToken(request);

                    unityOrganizationsResponse = unityServicesRestApi.GetUnityOrganizations(unityJWTTokenResponse.Token);

                    // Sorting happens before the proposal is picked, so the proposal is the first
                    // organization in comparer order rather than in server order.
                    unityOrganizationsResponse.Organizations.Sort(new UnityOrganizationByNameComparer());

                    progressText = PlasticLocalization.GetString(PlasticLocalization.Name.GettingDatacenters);

                    datacentersResponse = GetAvailableDatacenters(user, accessToken, plasticWebRestApi);

                    // Example: organizations sorted as "alpha", "beta" propose "alpha"; with no
                    // organizations the proposal is "new_organization".
                    proposedOrganizationName = unityOrganizationsResponse.Organizations.Count > 0
                        ? unityOrganizationsResponse.Organizations[0].Name
                        : "new_organization";

                    proposedOrganizationName = GetNonExistingOrganizationName(
                        proposedOrganizationName, user, accessToken, plasticWebRestApi);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(ExceptionsHandler.GetCorrectExceptionMessage(waiter.Exception));
                        return;
                    }

                    // Among the responses, only the datacenter one has its Error field checked
                    // here. When no exception occurred, a datacenter error replaces Success.
                    if (datacentersResponse.Error != null)
                    {
                        notify.Error(datacentersResponse.Error.Message);
                        return;
                    }

                    notify.Success(
                       unityJWTTokenResponse.Token,
                       unityOrganizationsResponse.Organizations,
                       proposedOrganizationName,
                       datacentersResponse.RegionDetails,
                       datacentersResponse.DefaultRegionIndex);
                },
                /*updateProgressDelegate*/ delegate
                {
                    progressControls.ShowProgress(progressText);
                });
        }

        /// <summary>
        /// Sets the token only for this one call and clears it in the finally, so the shared API
        /// object does not keep it.
        /// </summary>
        static AvailableRegionsResponse GetAvailableDatacenters(
            string user, string accessToken, IPlasticWebRestApi plasticWebRestApi)
        {
            try
            {
                plasticWebRestApi.SetToken(BuildWebApiToken.FromUserPassword(
                    user, accessToken));

                return plasticWebRestApi.GetDatacenters();
            }
            finally
            {
                plasticWebRestApi.SetToken(null);
            }
        }

        /// <summary>
        /// Tries the base name, then base_2 through base_6. Example: if "acme" and "acme_2" are
        /// taken, the result is "acme_3". After MAX_SEARCH_ATTEMPTS failures the last name tried is
        /// returned whatever the server answers for it.
        /// </summary>
        static string GetNonExistingOrganizationName(
            string proposedOrganizationName, string user, string accessToken, IPlasticWebRestApi plasticWebRestApi)
        {
            try
            {
                plasticWebRestApi.SetToken(BuildWebApiToken.FromUserPassword(
                    user, accessToken));

                string organizationName = proposedOrganizationName;
                // i is the numeric suffix for the next candidate and stays one ahead of x, which
                // counts the alternates tried so far.
                int i = 2;
                for (int x = 0;
                    !plasticWebRestApi.IsValidOrganization(organizationName).IsValidOrganizationName
                        && x < MAX_SEARCH_ATTEMPTS;
                    x++)
                {
                    organizationName = proposedOrganizationName + "_" + i;
                    i++;
                }

                return organizationName;
            }
            finally
            {
                plasticWebRestApi.SetToken(null);
            }
        }

        const int MAX_SEARCH_ATTEMPTS = 5;
    }
}
