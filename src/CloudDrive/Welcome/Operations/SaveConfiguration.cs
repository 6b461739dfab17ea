/*
 * Implements ISaveConfiguration by handing each write to the Plastic configuration helpers;
 * profile and client writes use UTP working mode with an empty final argument.
 */
using PlasticGui;
using PlasticGui.Configuration.TeamEdition;

namespace CloudDrive.Welcome.Operations
{
    public class SaveConfiguration : ISaveConfiguration
    {
        void ISaveConfiguration.WriteToTokensConf(string server, string user, string accessToken)
        {
            // The user is passed both in the user position and as the last argument.
            Plastic.API.SaveToken(server, user, accessToken, user);
        }

        void ISaveConfiguration.WriteToProfilesConf(string server, string user)
        {
            ProfilesConfig.SaveProfile(server, Codice.CM.Common.SEIDWorkingMode.UTP, user, string.Empty);
        }

        void ISaveConfiguration.WriteToClientConf(string server, string user)
        {
            ConfigurationActions.SaveClientConfig(server, Codice.CM.Common.SEIDWorkingMode.UTP, user, string.Empty);
        }
    }
}
