// Stand-in for the maker's Codice.Client.Common.WebApi: the web services client, answered by the
// stand-in store (stubs/StandInServer).
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common.WebApi.Responses;
using StandInServer;

namespace Codice.Client.Common.WebApi
{
    public interface IPlasticWebRestApi
    {
        NewVersionResponse GetLastVersion();
    }

    public class PlasticWebRestApi : IPlasticWebRestApi
    {
        /// <summary>
        /// The newest version the store offers (newversion.txt), or null when it offers none.
        /// </summary>
        public NewVersionResponse GetLastVersion()
        {
            string file = StandInStore.GetPath(NEW_VERSION_FILE);
            if (!File.Exists(file))
                return null;

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }

            if (!values.TryGetValue("version", out string version) || version.Length == 0)
                return null;

            return new NewVersionResponse
            {
                Version = version,
                DownloadLink = Get(values, "link"),
                ReleaseNotes = Get(values, "text").Replace("\\n", "\n"),
                ReleaseDate = Get(values, "date"),
                ReleaseNotesLink = Get(values, "noteslink")
            };
        }

        static string Get(Dictionary<string, string> values, string key)
        {
            return values.TryGetValue(key, out string value) ? value : string.Empty;
        }

        const string NEW_VERSION_FILE = "newversion.txt";
    }
}

namespace Codice.Client.Common.WebApi.Responses
{
    public class NewVersionResponse
    {
        public string Version { get; set; }
        public string DownloadLink { get; set; }
        public string ReleaseNotes { get; set; }
        public string ReleaseDate { get; set; }
        public string ReleaseNotesLink { get; set; }
    }
}
