/*
 * Creates a subscription for a new organization tied to a Unity organization and reports the
 * result through INotify. Run first checks on the caller's thread that a Unity organization, an
 * organization name and a datacenter were all given, and calls ValidationFailed if any is empty.
 * Otherwise it shows progress. On the waiter's thread it asks the web API whether the name is
 * usable, creates the subscription, and saves a profile and token for the new cloud server. The
 * after-operation delegate then hides progress and makes one callback: Error,
 * OrganizationUnavailable or Success.
 */
using System;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Requests;
using Codice.Client.Common.WebApi.Responses;
using Codice.CM.Common;
using Codice.CM.Interfaces;
using Codice.Utils;

using PlasticGui;

namespace CloudDrive.Welcome.Operations
{
    internal static class CreateUGOSubscription
    {
        /// <summary>
        /// Input for Run. The two tokens serve different calls: PlasticToken authenticates the name
        /// check and is saved locally, and UnityJWTToken authorizes CreateSubscription.
        /// </summary>
        internal class Data
        {
            internal readonly string User;
            internal readonly string PlasticToken;
            internal readonly string UnityJWTToken;
            internal readonly string UnityOrganizationGenesisId;
            internal readonly string UVCSOrganizationName;
            internal readonly string UVCSDatacenter;

            internal Data(
                string user,
                string plasticToken,
                string unityJWTToken,
                string unityOrganizationGenesisId,
                string uvcsOrganizationName,
                string uvcsDatacenter)
            {
                User = user;
                PlasticToken = plasticToken;
                UnityJWTToken = unityJWTToken;
                UnityOrganizationGenesisId = unityOrganizationGenesisId;
                UVCSOrganizationName = uvcsOrganizationName;
                UVCSDatacenter = uvcsDatacenter;
            }
        }

        /// <summary>
        /// Holds one message per input field. A field stays null when its input passed, so the
        /// panel can mark every bad field at once.
        /// </summary>
        internal class ValidationResult
        {
            internal string UnityOrganizationError;
            internal string OrganizationError;
            internal string DatacenterError;
        }

        /// <summary>
        /// Run makes exactly one of these calls. ValidationFailed comes synchronously, and the
        /// others come from the after-operation delegate.
        /// </summary>
        internal interface INotify
        {
            void Success(string organization);
            void ValidationFailed(ValidationResult validationResult);
            void OrganizationUnavailable();
            void Error(string message);
        }

        internal static void Run(
            IPlasticWebRestApi plasticWebRestApi,
            IUnityServicesRestApi unityServicesRestApi,
            Data data,
            IProgressControls progressControls,
            INotify notify)
        {
            // Validation runs before tracking, progress or any server call, so incomplete input
            // sends nothing.
            if (!ValidateData.IsValid(
                data.UnityOrganizationGenesisId,
                data.UVCSOrganizationName,
                data.UVCSDatacenter,
                out ValidationResult result))
            {
                notify.ValidationFailed(result);
                return;
            }

            // Joins the new organization name with the API's default cloud alias. The result is
            // the key the profile and token are saved under below, and it also appears in the
            // progress text.
            string cloudServer = Codice.CM.Common.CloudServer.BuildFullyQualifiedName(
                data.UVCSOrganizationName,
                plasticWebRestApi.GetDefaultCloudAlias());

            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.FromData(
                    data.User,
                    data.UVCSOrganizationName),
                "create ugo subscription");

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateUGOSubscriptionCreatingSubscription, cloudServer));

            // Written on the waiter's thread and read afterwards. It stays null if
            // IsValidOrganizationName throws, which is why the after-operation delegate tests
            // waiter.Exception first.
            IsValidOrganizationNameResponse isValidOrganizationResponse = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(

                /*threadOperationDelegate*/ delegate
                {
                    isValidOrganizationResponse = IsValidOrganizationName(
                        data.UVCSOrganizationName,
                        data.User,
                        data.PlasticToken,
                        plasticWebRestApi);

                    // A server error on the name check skips the subscription and both local
                    // saves. The after-operation delegate turns that error into a callback.
                    if (isValidOrganizationResponse.Error != null)
                        return;

                    unityServicesRestApi.CreateSubscription(
                        data.UnityJWTToken,
                        data.UnityOrganizationGenesisId,
                        new CreateUnitySubscriptionRequest
                        {
                            IsUGOSubscription = true,
                            UVCSOrganizationName = data.UVCSOrganizationName,
                            UVCSDatacenter = data.UVCSDatacenter
                        });

                    // Profile and token are saved only after CreateSubscription returns without
                    // throwing, so a failed subscription stores no credentials for the server.
                    ProfilesConfig.SaveProfile(
                        cloudServer,
                        SEIDWorkingMode.CloudWebAppAuthenticationMode,
                        data.User,
                        data.PlasticToken);

                    Plastic.API.SaveToken(
                        cloudServer, data.User, data.PlasticToken, data.User);
                },

                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(ExceptionsHandler.GetCorrectExceptionMessage(waiter.Exception));
                        return;
                    }

                    if (isValidOrganizationResponse.Error != null)
                    {
                        // This one error code gets its own callback so the panel can ask for a
                        // different name. Any other error is reported by its message.
                        if (isValidOrganizationResponse.Error.ErrorCode == "OrganizationAlreadyExists")
                        {
                            notify.OrganizationUnavailable();
                            return;
                        }

                        notify.Error(isValidOrganizationResponse.Error.Message);
                        return;
                    }

                    notify.Success(data.UVCSOrganizationName);
                });
        }

        /// <summary>
        /// Sets the user's token on the shared API object for this one call only. The finally
        /// clears it whether the call returns or throws, so later calls on the same object run
        /// without it.
        /// </summary>
        static IsValidOrganizationNameResponse IsValidOrganizationName(
            string organizationName,
            string user,
            string accessToken,
            IPlasticWebRestApi plasticWebRestApi)
        {
            try
            {
                plasticWebRestApi.SetToken(BuildWebApiToken.FromUserPassword(
                    user, accessToken));

                return plasticWebRestApi.IsValidOrganization(organizationName);
            }
            finally
            {
                plasticWebRestApi.SetToken(null);
            }
        }

        static class ValidateData
        {
            /// <summary>
            /// Checks every field instead of stopping at the first empty one. Example: an empty
            /// name and datacenter give two messages, UnityOrganizationError stays null, and the
            /// result is false.
            /// </summary>
            internal static bool IsValid(
                string unityOrganizationGenesisId,
                string organizationName,
                string datacenter,
                out ValidationResult errors)
            {
                errors = new ValidationResult();
                bool isValid = true;

                if (string.IsNullOrEmpty(unityOrganizationGenesisId))
                {
                    errors.UnityOrganizationError = "Please select Unity organization";
                    isValid = false;
                }

                if (string.IsNullOrEmpty(organizationName))
                {
                    errors.OrganizationError = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreateUGOSubscriptionOrganizationNameEmpty);
                    isValid = false;
                }

                if (string.IsNullOrEmpty(datacenter))
                {
                    errors.DatacenterError = PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreateUGOSubscriptionDatacenterEmpty);
                    isValid = false;
                }

                return isValid;
            }
        }
    }
}
