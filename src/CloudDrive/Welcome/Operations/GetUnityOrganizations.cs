/*
 * Fetches the caller's Unity organizations on a background waiter. It exchanges the auth access
 * token for a Unity JWT, then uses that JWT to request the organization list and sorts it by name.
 * The completion delegate hides progress and reports either an error message or the JWT together
 * with the sorted list.
 */
using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Requests;
using Codice.Client.Common.WebApi.Responses;
using PlasticGui;

namespace CloudDrive.Welcome.Operations
{
    internal static class GetUnityOrganizations
    {
        internal static void Run(
            IUnityServicesRestApi restApi,
            string authAccessToken,
            IProgressControls progressControls,
            INotify notify)
        {
            progressControls.ShowProgress("Getting Unity organizations ...");

            UnityJWTTokenResponse unityJWTTokenResponse = null;
            UnityOrganizationsResponse unityOrganizationsResponse = null;

            // Execute runs the first delegate as background work and the second once it finishes;
            // the two locals above are filled by the first and read by the second.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    UnityJWTTokenRequest request = new UnityJWTTokenRequest
                    {
                        Token = authAccessToken
                    };
                    unityJWTTokenResponse = restApi.CreateUnityJWTToken(request);
                    unityOrganizationsResponse = restApi.GetUnityOrganizations(unityJWTTokenResponse.Token);
                    // The sort happens on the worker before Success sees the list, so callers get
                    // it ordered case-insensitively by name, with null entries first.
                    unityOrganizationsResponse.Organizations.Sort(new UnityOrganizationByNameComparer());
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // A failure from either REST call or from the sort ends up here, and
                        // Success is not called.
                        notify.Error(ExceptionsHandler.GetCorrectExceptionMessage(
                            waiter.Exception));
                        return;
                    }

                    notify.Success(unityJWTTokenResponse.Token, unityOrganizationsResponse.Organizations);
                });
        }

        internal interface INotify
        {
            void Success(string unityJWTToken, List<UnityOrganizationsResponse.Organization> unityOrganizations);
            void Error(string message);
        }
    }
}
