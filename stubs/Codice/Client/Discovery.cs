// Stand-in for the maker's Codice.Client.Common server discovery and edition: the "local network"
// is the stand-in store's servers.txt (no network traffic), and the client is the cloud edition.
using System;
using System.Collections.Generic;

using StandInServer;

namespace Codice.Client.Common
{
    public class DiscoveredServer
    {
        public string Address;
        public int Port;
        public string Version;
    }

    /// <summary>
    /// Finds the servers on the local network: while started, each call hands out the servers of
    /// servers.txt (written host:port) that it has not handed out yet.
    /// </summary>
    public class AutoDiscoveryClient
    {
        public void Start()
        {
            lock (mLock)
                mbStarted = true;
        }

        public void Stop()
        {
            lock (mLock)
                mbStarted = false;
        }

        public List<DiscoveredServer> GetNewDiscoveredServers()
        {
            List<DiscoveredServer> result = new List<DiscoveredServer>();

            lock (mLock)
            {
                if (!mbStarted)
                    return result;

                foreach (StandInAccounts.Server server in StandInAccounts.GetServers())
                {
                    string address = server.Address;
                    if (address.StartsWith(SSL_PREFIX, StringComparison.OrdinalIgnoreCase))
                        address = address.Substring(SSL_PREFIX.Length);

                    int colon = address.LastIndexOf(':');
                    if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out int port))
                        continue;

                    if (!mFound.Add(address.ToLowerInvariant()))
                        continue;

                    result.Add(new DiscoveredServer
                    {
                        Address = address.Substring(0, colon),
                        Port = port,
                        Version = server.Version
                    });
                }
            }

            return result;
        }

        readonly HashSet<string> mFound = new HashSet<string>();
        readonly object mLock = new object();
        bool mbStarted;

        const string SSL_PREFIX = "ssl://";
    }

    public static class EditionToken
    {
        /// <summary>
        /// This client is built as the cloud edition only.
        /// </summary>
        public static bool IsCloudEdition()
        {
            return true;
        }
    }
}

namespace Codice.Client.Common.Connection.AskCredentialsToUser
{
    using Codice.CM.Common;

    /// <summary>
    /// What the client's connection asks the GUI when a server wants credentials.
    /// </summary>
    public interface IGui
    {
        DialogData AskUserForCredentials(string servername, SEIDWorkingMode seidWorkingMode);
    }

    public class DialogData
    {
        public readonly bool Result;
        public readonly Credentials Credentials;
        public readonly SEIDWorkingMode Mode;

        public static DialogData Success(Credentials credentials)
        {
            return new DialogData(true, credentials, credentials.Mode);
        }

        public static DialogData Failure(SEIDWorkingMode mode)
        {
            return new DialogData(false, null, mode);
        }

        DialogData(bool result, Credentials credentials, SEIDWorkingMode mode)
        {
            Result = result;
            Credentials = credentials;
            Mode = mode;
        }
    }
}
