// Stand-in for the maker's Codice.Client.Common library: message boxes behind an interface, the
// client configuration file, size texts and the shared exception handler.
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Threading;

using Codice.LogWrapper;
using Codice.Utils;

namespace Codice.Client.Common
{
    public static class GuiMessage
    {
        public enum GuiMessageType { Informational, Warning, Error, Question }

        public enum GuiMessageResponseButton { Positive, Neutral, Cancel }

        public interface IGuiMessage
        {
            void ShowMessage(string title, string message, GuiMessageType messageType);
            void ShowError(string message);
            GuiMessageResponseButton ShowQuestion(string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText);
            GuiMessageResponseButton ShowQuestionWithCheckBox(string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText,
                MultiLinkLabelData dontShowAgainContent, out bool checkBoxValue);
            bool ShowQuestion(string title, string message, string yesButton);
            bool ShowQuestionWithLearnMore(string title, string message, string yesButton,
                string noButton, MultiLinkLabelData learnMoreContent);
            bool ShowYesNoQuestion(string title, string message);
            GuiMessageResponseButton ShowYesNoCancelQuestion(string title, string message);
            bool ShowYesNoQuestionWithType(string title, string message, GuiMessageType messageType);
        }

        public static void Initialize(IGuiMessage guiMessage, string title)
        {
            mGuiMessage = guiMessage;
            mTitle = title;
        }

        public static string GetTitle()
        {
            return mTitle;
        }

        public static void ShowError(string message)
        {
            mGuiMessage.ShowError(message);
        }

        public static bool ShowYesNoQuestion(string title, string message)
        {
            return mGuiMessage.ShowYesNoQuestion(title, message);
        }

        static IGuiMessage mGuiMessage;
        static string mTitle;
    }

    /// <summary>
    /// A text with links: each entry of LinkTexts inside Text opens the Urls entry at its index.
    /// </summary>
    public class MultiLinkLabelData
    {
        public string Text;
        public string[] LinkTexts = new string[0];
        public string[] Urls = new string[0];
    }

    public class ClientConfigData
    {
        /// <summary>
        /// The prefix of the workspace metadata folders; saved into client.conf when set.
        /// </summary>
        public string CloudDriveWkConfigDir
        {
            get { return GetValue(CLOUD_DRIVE_WK_CONFIG_DIR_KEY); }
            set { SetValue(CLOUD_DRIVE_WK_CONFIG_DIR_KEY, value); }
        }

        internal ClientConfigData(string file)
        {
            mFile = file;

            if (!File.Exists(file))
                return;

            foreach (string line in File.ReadAllLines(file))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    mValues[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
        }

        /// <summary>
        /// The value for this run when one is set (not saved), else the file's.
        /// </summary>
        internal string GetValue(string key)
        {
            if (mOverrides.TryGetValue(key, out string overridden))
                return overridden;

            return mValues.TryGetValue(key, out string value) ? value : null;
        }

        internal void SetOverride(string key, string value)
        {
            mOverrides[key] = value;
        }

        internal void ClearOverrides()
        {
            mOverrides.Clear();
        }

        internal void SetValue(string key, string value)
        {
            mValues[key] = value;

            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in mValues)
                lines.Add(pair.Key + "=" + pair.Value);

            File.WriteAllLines(mFile, lines);
        }

        readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
        readonly Dictionary<string, string> mOverrides = new Dictionary<string, string>();
        readonly string mFile;

        const string CLOUD_DRIVE_WK_CONFIG_DIR_KEY = "clouddrivewkconfigdir";
    }

    /// <summary>
    /// The client configuration: plain key=value lines in client.conf, in the user config folder.
    /// </summary>
    public partial class ClientConfig
    {
        public static void UseCloudDriveWorkingDir()
        {
            mConfigFile = UserConfigFolder.GetConfigFile(CLIENT_CONF);
            mInstance = null;
        }

        /// <summary>
        /// Works with the cloud server as the user for this run, until Reset.
        /// </summary>
        public static void InitForCloudDrive(string server, string user)
        {
            Get().mData.SetOverride(SERVER_KEY, server);
            Get().mData.SetOverride(UserInfo.USER_KEY, user);
        }

        public static void Reset()
        {
            Get().mData.ClearOverrides();
        }

        /// <summary>
        /// Reads the client configuration from another file from now on.
        /// </summary>
        public static void UseConfigFile(string file)
        {
            mConfigFile = file;
            mInstance = null;
        }

        public static bool IsConfigured()
        {
            return File.Exists(mConfigFile);
        }

        public static ClientConfig Get()
        {
            if (mInstance == null)
                mInstance = new ClientConfig(new ClientConfigData(mConfigFile));

            return mInstance;
        }

        public ClientConfigData GetClientConfigData()
        {
            return mData;
        }

        ClientConfig(ClientConfigData data)
        {
            mData = data;
        }

        readonly ClientConfigData mData;

        static ClientConfig mInstance;
        static string mConfigFile;

        const string CLIENT_CONF = "client.conf";
    }

    public static class SizeConverter
    {
        public static string ConvertToSizeString(long size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };

            double value = size;
            int unit = 0;

            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return unit == 0 ?
                string.Format("{0} {1}", size, units[0]) :
                string.Format("{0:0.##} {1}", value, units[unit]);
        }
    }
}

namespace Codice.Client.Common.Threading
{
    public static class ExceptionsHandler
    {
        /// <summary>
        /// Logs the exception and, on the UI thread, shows its message.
        /// </summary>
        public static void HandleException(string source, Exception ex)
        {
            LogException(source, ex);

            if (Dispatcher.UIThread.CheckAccess())
                GuiMessage.ShowError(GetCorrectExceptionMessage(ex));
        }

        public static void DisplayException(Exception ex)
        {
            HandleException("Display", ex);
        }

        public static void LogException(string source, Exception ex)
        {
            mLog.ErrorFormat("{0}: {1}{2}{3}", source, ex.Message, Environment.NewLine, ex.StackTrace);
        }

        public static string GetCorrectExceptionMessage(Exception ex)
        {
            while (ex is AggregateException && ex.InnerException != null)
                ex = ex.InnerException;

            return ex.Message;
        }

        static readonly ILog mLog = LogManager.GetLogger("ExceptionsHandler");
    }
}

namespace Codice.Client.Common
{
    /// <summary>
    /// The client configuration given on the command line: another client.conf, tokens and cloud
    /// regions files, and the working mode, user, password, token, server and cache server for
    /// this run (not saved).
    /// </summary>
    public static class ClientConfigurationArguments
    {
        public static bool TryProcess(
            string clientConf, string workingMode,
            string user, string password, string token,
            string server, string cacheServer,
            string tokensConf, string cloudRegionsConf, string profile, out string error)
        {
            error = null;

            foreach (string file in new[] { clientConf, tokensConf, cloudRegionsConf })
            {
                if (file != null && !File.Exists(file))
                    error = string.Format("The file '{0}' can't be read.", file);
            }

            if (workingMode != null && !Enum.TryParse(workingMode, out Codice.CM.Common.SEIDWorkingMode _))
                error = string.Format("'{0}' is not a working mode.", workingMode);

            if (error != null)
                return false;

            if (clientConf != null)
                ClientConfig.UseConfigFile(clientConf);

            ClientConfigData data = ClientConfig.Get().GetClientConfigData();
            string[,] values =
            {
                { "workingmode", workingMode }, { "user", user }, { "password", password },
                { "token", token }, { "server", server }, { "cacheserver", cacheServer }
            };

            for (int i = 0; i < values.GetLength(0); i++)
            {
                if (values[i, 1] != null)
                    data.SetOverride(values[i, 0], values[i, 1]);
            }

            return true;
        }
    }
}
