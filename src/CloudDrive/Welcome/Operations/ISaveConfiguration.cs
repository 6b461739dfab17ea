/*
 * Declares writing a server and user to client, profiles and tokens configuration.
 */
namespace CloudDrive.Welcome.Operations
{
    public interface ISaveConfiguration
    {
        void WriteToClientConf(string server, string user);
        void WriteToProfilesConf(string server, string user);
        void WriteToTokensConf(string server, string user, string accessToken);
    }
}
