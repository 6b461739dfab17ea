using System.Collections.Generic;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using PlasticGui;

namespace CloudDrive.Welcome.Operations
{
    /// <summary>
    /// Fetches the datacenters a new organization can be created in, with the signed-in user's
    /// token; results arrive through INotify after the background work ends.
    /// </summary>
    internal static class GetDatacenters
    {
        internal static void Run(
            IPlasticWebRestApi restApi,
            string user,
            string accessToken,
            IProgressControls progressControls,
            INotify notify)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.GettingDatacenters));

            AvailableRegionsResponse response = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // The token is set only for this call and always cleared, as the initial load
                    // does.
                    try
                    {
                        restApi.SetToken(BuildWebApiToken.FromUserPassword(user, accessToken));
                        response = restApi.GetDatacenters();
                    }
                    finally
                    {
                        restApi.SetToken(null);
                    }
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(ExceptionsHandler.GetCorrectExceptionMessage(waiter.Exception));
                        return;
                    }

                    if (response.Error != null)
                    {
                        notify.Error(response.Error.Message);
                        return;
                    }

                    notify.Success(response.RegionDetails, response.DefaultRegionIndex);
                });
        }

        internal interface INotify
        {
            void Success(List<AvailableRegion> datacenters, int defaultDatacenter);
            void Error(string message);
        }
    }
}
