/*
 * Checks a name in two steps: a local check for a null or empty name, then a background server
 * call. That call sets the user's token, asks the server and clears the token. The completion
 * delegate then makes exactly one INotify call, tested in this order: exception, already-exists
 * error, other error, success. Passing the name back to each callback lets a caller with several
 * checks in flight match every reply to its request.
 */
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using PlasticGui;

namespace CloudDrive.Welcome.Operations
{
    /// <summary>
    /// Checks whether an organization name is free. An empty name fails at once; otherwise the
    /// server is asked in the background and every reply names the organization it is about, so
    /// the caller can drop replies for a name it no longer shows.
    /// </summary>
    internal static class IsValidOrganization
    {
        internal static void Run(
            string organizationName,
            string user,
            string accessToken,
            IPlasticWebRestApi restApi,
            INotify notify)
        {
            // Only null or empty is caught here; a name of spaces goes on to the server.
            if (string.IsNullOrEmpty(organizationName))
            {
                notify.ValidationFailed(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateUGOSubscriptionOrganizationNameEmpty));
                return;
            }

            // The background delegate assigns this and the completion delegate reads it. It stays
            // null when the call throws, so the exception check must come before any use of
            // response.
            IsValidOrganizationNameResponse response = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // The finally clears the token on success and on failure, so restApi does not
                    // keep this user's token for later calls.
                    try
                    {
                        restApi.SetToken(BuildWebApiToken.FromUserPassword(user, accessToken));
                        response = restApi.IsValidOrganization(organizationName);
                    }
                    finally
                    {
                        restApi.SetToken(null);
                    }
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        notify.Error(organizationName,
                            ExceptionsHandler.GetCorrectExceptionMessage(waiter.Exception));
                        return;
                    }

                    // This specific error code must be tested before the general error branch
                    // below; otherwise a taken name would come back as Error instead of
                    // OrganizationUnavailable.
                    if (response.Error != null && response.Error.ErrorCode == "OrganizationAlreadyExists")
                    {
                        notify.OrganizationUnavailable(organizationName);
                        return;
                    }

                    if (response.Error != null)
                    {
                        notify.Error(organizationName, response.Error.Message);
                        return;
                    }

                    // This is reached only when there was no exception and the response carried no
                    // error.
                    notify.OrganizationAvailable(organizationName);
                });
        }

        internal interface INotify
        {
            void OrganizationAvailable(string organizationName);
            void OrganizationUnavailable(string organizationName);
            /// <summary>
            /// Unlike the other callbacks, this one gets the message text rather than the
            /// organization name.
            /// </summary>
            void ValidationFailed(string validationResult);
            void Error(string organizationName, string message);
        }
    }
}
