// Stand-in for the maker's Codice client encryption pieces: the provider of a server's encryption
// password, the password encryption and the display form of a server.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Codice.Client.Common.Encryption
{
    public class ClientEncryptionServiceProvider
    {
        public interface IEncryptioPasswordProvider
        {
            /// <summary>
            /// The encrypted encryption password for the server, or null when there is none.
            /// </summary>
            string GetEncryptionEncryptedPassword(string server);
        }
    }
}

namespace Codice.Client.Common
{
    public static class ResolveServer
    {
        /// <summary>
        /// A cloud server ("organization@cloud") shows as its organization; others show as given.
        /// </summary>
        public static string ToDisplayString(string server)
        {
            const string CLOUD_SUFFIX = "@cloud";

            if (server != null && server.EndsWith(CLOUD_SUFFIX, StringComparison.OrdinalIgnoreCase))
                return server.Substring(0, server.Length - CLOUD_SUFFIX.Length) + " (cloud)";

            return server;
        }
    }
}

namespace Codice.Utils
{
    public static class CryptoServices
    {
        /// <summary>
        /// The password encrypted with the client's key, as base64; an empty password stays empty.
        /// The same password always gives the same text, so encrypted forms can be compared.
        /// </summary>
        public static string GetEncryptedPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return string.Empty;

            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(KEY_PHRASE));
                return Convert.ToBase64String(
                    aes.EncryptCbc(Encoding.UTF8.GetBytes(password), new byte[16]));
            }
        }

        const string KEY_PHRASE = "client password key";
    }
}
