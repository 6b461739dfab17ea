// Stand-in for the maker's PlasticGui account and server-configuration logic: saving an account
// into the client configuration (client.conf keys "user" and "server"), loading it, connecting
// to a server and checking credentials against the stand-in store, the input checks of the
// sign-in forms and the web pages the sign-in views link to.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui
{
    public static class UnityUrl
    {
        public static class DevOps
        {
            public static string GetSignUp() { return "https://devops.example/sign-up"; }
            public static string GetTermsOfService() { return "https://devops.example/terms-of-service"; }
            public static string GetPrivacyPolicy() { return "https://devops.example/privacy-policy"; }
        }

        public static class UnityDashboard
        {
            public static class Plastic
            {
                public static string Get() { return "https://dashboard.example/plastic"; }
            }

            public static class CloudDrive
            {
                /// <summary>
                /// The organization's drive workspaces page of the cloud dashboard.
                /// </summary>
                public static string GetWorkspaces(string organization)
                {
                    return "https://dashboard.example/organizations/" +
                        Uri.EscapeDataString(organization) + "/cloud-drive/workspaces";
                }
            }
        }

        public static class UnityWebsite
        {
            public static string DevOps() { return "https://website.example/devops"; }
        }
    }

    public static class NotSupportedMethod
    {
        public static bool IsNotSupportedMethodError(Exception ex)
        {
            return ex is NotSupportedException;
        }
    }
}

namespace PlasticGui.WorkspaceWindow.Home
{
    public class UserAccount
    {
        public enum Type { Cloud, OnPremises }

        public string Server;
    }

    /// <summary>
    /// The client keeps one account: its user and server in client.conf, where the sync engine
    /// reads them; the file's other keys are kept.
    /// </summary>
    public static class UserAccounts
    {
        public static void SaveAccount(string server, string user, string password,
            SEIDWorkingMode mode, Action<string> onSuccess, Action<string> onError, string proxy)
        {
            try
            {
                Save(server, user);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex.Message);
                return;
            }

            onSuccess?.Invoke(user);
        }

        public static void EditAccount(UserAccount account, string server, string user, string password,
            SEIDWorkingMode mode, Action<string> onError, string proxy)
        {
            SaveAccount(server, user, password, mode, null, onError, proxy);
        }

        /// <summary>
        /// Saves the account on the first organization whose cloud server is available, on a
        /// background thread; an error when none is.
        /// </summary>
        public static void SaveAccountWithFirstAvailableServerInThreadWaiter(
            string user, string password, SEIDWorkingMode mode, List<string> cloudOrganizations,
            string authProviderName, IPlasticWebRestApi restApi,
            IAuthenticationProgressControls progressControls,
            Action<string> onSuccess, Action<string> onError)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    string organization = cloudOrganizations.Find(StandInRepositories.OrganizationExists);

                    if (organization == null)
                        throw new Exception(cloudOrganizations.Count == 0 ?
                            string.Format("The user '{0}' belongs to no organization.", user) :
                            "None of the user's organizations is available.");

                    Save(StandInAccounts.GetCloudServer(organization), user);
                },
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        onError(waiter.Exception.Message);
                        return;
                    }

                    onSuccess(user);
                });
        }

        internal static void Save(string server, string user)
        {
            ClientConfigData data = ClientConfig.Get().GetClientConfigData();
            data.SetValue(USER_KEY, user);
            data.SetValue(SERVER_KEY, server);
        }

        const string USER_KEY = "user";
        const string SERVER_KEY = "server";
    }
}

namespace PlasticGui.Configuration
{
    /// <summary>
    /// Keeps the server the user proposes and its SSL form: "ssl://host:port".
    /// </summary>
    public class ConfigurationDialogUserAssistant
    {
        public bool IsSslServer(string server)
        {
            return server != null && server.StartsWith(SSL_PREFIX, StringComparison.OrdinalIgnoreCase);
        }

        public string GetProposedServer()
        {
            return mServer;
        }

        public void OnServerChanged(string server)
        {
            mServer = server?.Trim() ?? string.Empty;
        }

        public void OnSslChanged(string server, bool isSsl)
        {
            string plain = IsSslServer(server) ? server.Substring(SSL_PREFIX.Length) : server ?? string.Empty;
            mServer = isSsl ? SSL_PREFIX + plain : plain;
        }

        string mServer = string.Empty;

        const string SSL_PREFIX = "ssl://";
    }

    public static class LoadConfiguration
    {
        public interface INotify
        {
            string GetServer();
            void SetServer(string server, SEIDWorkingMode workingMode, string cacheServer);
            void SetServerNotificationMessage(string message);
        }

        /// <summary>
        /// Reads the saved server on a background thread and fills it in (with its working mode
        /// as the store gives it) where the view has no server yet.
        /// </summary>
        public static void LoadInThreadWaiter(INotify notify, ConfigurationDialogUserAssistant assistant)
        {
            string server = null;
            SEIDWorkingMode mode = SEIDWorkingMode.SEIDWorkingModeDefaultOnPremMode;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    server = ClientConfig.Get().GetWorkspaceServer();
                    if (!string.IsNullOrEmpty(server))
                        mode = TeamEdition.ServerWorkingMode.Get(server) ?? mode;
                },
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        notify.SetServerNotificationMessage(waiter.Exception.Message);
                        return;
                    }

                    if (string.IsNullOrEmpty(server) || !string.IsNullOrEmpty(notify.GetServer()))
                        return;

                    notify.SetServer(server, mode, null);
                });
        }
    }

    public static class Localization
    {
        public static string GetCorrectExceptionMessage(string message)
        {
            return message;
        }
    }
}

namespace PlasticGui.Configuration.TeamEdition
{
    public static class Edition
    {
        /// <summary>
        /// The edition the client is: "cloud" or "team" (on-premises).
        /// </summary>
        public static string Current
        {
            get { return EditionToken.IsCloudEdition() ? "cloud" : "team"; }
        }
    }

    static class ServerWorkingMode
    {
        /// <summary>
        /// How the server signs users in, as the store gives it; null for an unknown server.
        /// </summary>
        internal static SEIDWorkingMode? Get(string server)
        {
            StandInAccounts.Server known = StandInAccounts.FindServer(server);
            if (known == null)
                return null;

            return Enum.TryParse(known.WorkingMode, true, out SEIDWorkingMode mode) ?
                mode : SEIDWorkingMode.SEIDWorkingModeDefaultOnPremMode;
        }

        internal static Exception NotAvailable(string server)
        {
            return new Exception(string.Format("The server '{0}' is not available.", server));
        }
    }

    public static class ConfigurationConnectServerButtonClickEvent
    {
        /// <summary>
        /// Connects to the server on a background thread and hands on how it signs users in.
        /// </summary>
        public static void ClickInThreadWaiter(
            string server,
            Action clearMessages,
            Action<string> showError,
            Action<string> showProgress,
            Action hideProgress,
            Action<string> showNotification,
            Action disableControls,
            Action enableControls,
            Action<SEIDWorkingMode> onConnected,
            Action<SEIDWorkingMode> setWorkingMode,
            Action<bool> onFinished)
        {
            clearMessages();
            disableControls();
            showProgress(PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));

            SEIDWorkingMode? mode = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    mode = ServerWorkingMode.Get(server);
                    if (mode == null)
                        throw ServerWorkingMode.NotAvailable(server);
                },
                () =>
                {
                    hideProgress();
                    enableControls();

                    if (waiter.Exception != null)
                    {
                        showError(waiter.Exception.Message);
                        onFinished(false);
                        return;
                    }

                    setWorkingMode(mode.Value);
                    onConnected(mode.Value);
                    onFinished(true);
                });
        }
    }

    public static class ConfigurationCheckCredentialsButtonClickEvent
    {
        /// <summary>
        /// Checks the user against the server on a background thread: the server must be known
        /// and the user one of the store's users (the store keeps no passwords).
        /// </summary>
        public static void ClickInThreadWaiter(
            SEIDWorkingMode mode,
            string user,
            string password,
            string edition,
            Configuration.ConfigurationDialogUserAssistant assistant,
            Action clearMessages,
            Action<string> showError,
            Action<string> showProgress,
            Action hideProgress,
            Action<string> showNotification,
            Action disableControls,
            Action enableControls,
            Action<SEIDWorkingMode> setWorkingMode,
            Action<bool> onSuccess,
            IPlasticWebRestApi restApi)
        {
            string server = assistant.GetProposedServer();

            clearMessages();
            disableControls();
            showProgress(PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    if (ServerWorkingMode.Get(server) == null)
                        throw ServerWorkingMode.NotAvailable(server);

                    if (StandInAccounts.FindUser(user) == null)
                        throw new Exception(string.Format("The user '{0}' is not known to '{1}'.", user, server));
                },
                () =>
                {
                    hideProgress();
                    enableControls();

                    if (waiter.Exception != null)
                    {
                        showError(waiter.Exception.Message);
                        return;
                    }

                    setWorkingMode(mode);
                    onSuccess(true);
                });
        }
    }

    public static class ValidateServerAndCreds
    {
        public static bool IsBrowserBased(SEIDWorkingMode mode)
        {
            return mode == SEIDWorkingMode.SSOWorkingMode || mode == SEIDWorkingMode.EXCHANGE_TOKEN;
        }

        public static bool IsPasswordRequired(SEIDWorkingMode mode)
        {
            return mode == SEIDWorkingMode.UPWorkingMode || mode == SEIDWorkingMode.EMAIL;
        }

        public static bool IsValidInput(
            string server, string user, SEIDWorkingMode mode, string password, Action<string> showError)
        {
            string error =
                string.IsNullOrWhiteSpace(server) ? "The server cannot be empty." :
                string.IsNullOrWhiteSpace(user) ? "The user name cannot be empty." :
                IsPasswordRequired(mode) && string.IsNullOrEmpty(password) ? "The password cannot be empty." :
                null;

            if (error != null)
                showError(error);

            return error == null;
        }

        /// <summary>
        /// A proxy is written host:port.
        /// </summary>
        public static bool ValidateProxy(string proxy, Action<string> showError)
        {
            int colon = proxy?.LastIndexOf(':') ?? -1;

            if (colon > 0 && int.TryParse(proxy.Substring(colon + 1), out _))
                return true;

            showError("The proxy must be written host:port.");
            return false;
        }
    }

    public static class RunGetAuthProviders
    {
        public interface INotify
        {
            void Success(string server, List<AuthProvider> authProviders);
            void Error(string message);
        }

        public static void RunInThreadWaiter(
            string server,
            IGetAuthProviders getAuthProviders,
            IAuthenticationProgressControls progressControls,
            INotify notify)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.WaitingForServerResponse));

            List<AuthProvider> providers = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => { providers = getAuthProviders.Get(); },
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        notify.Error(waiter.Exception.Message);
                        return;
                    }

                    notify.Success(server, providers);
                });
        }
    }
}

namespace PlasticGui.Configuration.CloudEdition.Welcome
{
    public static class ValidateEmailAndPassword
    {
        public class ValidationResult
        {
            public string UserError;
            public string PasswordError;
        }

        /// <summary>
        /// An email is some text, '@', and a domain with a dot; the password cannot be empty.
        /// </summary>
        public static bool IsValid(string email, string password, out ValidationResult result)
        {
            result = new ValidationResult();
            email = email?.Trim() ?? string.Empty;

            int at = email.IndexOf('@');
            if (at <= 0 || email.IndexOf('.', at) < at + 2 || email.EndsWith(".") || email.Contains(' '))
                result.UserError = "Enter a valid email address.";

            if (string.IsNullOrEmpty(password))
                result.PasswordError = "Enter your password.";

            return result.UserError == null && result.PasswordError == null;
        }
    }
}
