/*
 * Reads the command line once, in the constructor, into private fields: two bare flags, a drive
 * open link, and --key=value pairs. The connection values (config paths, working mode, user,
 * password, token, server, cache server) are then passed to
 * ClientConfigurationArguments.TryProcess. Callers read the other values later through the Has...
 * checks and getters. When processing fails, the error and each argument are logged, with password
 * and token values masked by HideSecret, but the constructor still returns normally.
 */
using System;
using Avalonia.Controls;
using Codice.Client.Common;
using Codice.LogWrapper;

namespace CloudDrive
{
    internal class CloudDriveArguments
    {
        internal CloudDriveArguments(string[] args)
        {
            // The fields must be filled before TryProcess reads them, so parsing comes first.
            ReadArguments(args);

            string error;
            if (ClientConfigurationArguments.TryProcess(
                mClientConf, mWorkingMode,
                mUser, mPassword, mToken,
                mServer, mCacheServer,
                mTokenConfPath, mCloudRegionsConf, null, out error))
            {
                return;
            }

            // The failure is only logged. Construction succeeds, and the getters still return
            // whatever was parsed.
            mLog.ErrorFormat("Unexpected error processing arguments. {0}", error);

            // Arguments are logged only on failure, at debug level, one per line. Each goes
            // through HideSecret, so a password or token value is not written out.
            foreach (string arg in args)
                mLog.DebugFormat("Argument: {0}", HideSecret(arg));
        }

        internal bool HasSleepDebug()
        {
            // -1 means "not set", so "--sleepdebug=-1" is the same as leaving it out. Any other
            // integer, including 0 or a negative value, counts as set.
            return mSleepInMilliseconds != -1;
        }

        internal bool HasToSkipOnboarding()
        {
            return mSkipOnboarding;
        }

        internal bool HasToSkipRegisterApp()
        {
            return mSkipRegisterApp;
        }

        public bool HasToCreateWorkspace()
        {
            // Null and empty both mean no request. For example, "--createworkspace=" parses to an
            // empty name and so creates nothing.
            return !string.IsNullOrEmpty(mWorkspaceNameToCreate);
        }

        internal bool HasToOpenCloudDriveLink()
        {
            return !string.IsNullOrEmpty(mOpenCloudDriveLink);
        }
    
        public bool HasCommandFile
        {
            get { return !string.IsNullOrEmpty(mCommandFile); }
        }

        internal int SleepInMilliseconds { get { return mSleepInMilliseconds; } }
        public string WorkspaceNameToCreate { get { return mWorkspaceNameToCreate; } }
        public string UVCSConnectionTarget { get { return mUVCSConnectionTarget; } }
        internal string OpenCloudDriveLink { get { return mOpenCloudDriveLink; } }
        public string CommandFile { get { return mCommandFile; } }

        /// <summary>
        /// Each argument goes through checks in a fixed order. Nulls are skipped, then the two
        /// flags are matched as whole strings. An open link is claimed before the key=value test,
        /// so a link that contains '=' is never split into a key. Keys must match a constant
        /// exactly and case-sensitively, and unknown keys and plain words are ignored. A repeated
        /// key keeps its last value. For example, "--user=a" is dropped because the known key is
        /// "--username".
        /// </summary>
        void ReadArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                    continue;

                if (args[i] == SKIP_ONBOARDING_ARG)
                {
                    mSkipOnboarding = true;
                    continue;
                }

                if (args[i] == SKIP_REGISTER_APP_ARG)
                {
                    mSkipRegisterApp = true;
                    continue;
                }

                if (ProcessCloudDriveLinkArgument(args[i]))
                    continue;

                if (!IsKeyValueArgument(args[i]))
                    continue;

                // Split keeps the text before the first '=', which matches where ReadArgumentValue
                // starts.
                string key = ReadArgumentKey(args[i]);
                // The value is all after the first '=': "--token=ab=c" gives "ab=c".
                string value = ReadArgumentValue(args[i]);
                if (key == CLIENT_CONF_ARG)
                {
                    mClientConf = value;
                    continue;
                }

                if (key == TOKENS_CONF_ARG)
                {
                    mTokenConfPath = value;
                    continue;
                }

                if (key == CLOUDREGIONS_CONF_ARG)
                {
                    mCloudRegionsConf = value;
                    continue;
                }

                if (key == WORKING_MODE_ARG)
                {
                    mWorkingMode = value;
                    continue;
                }

                if (key == USER_ARG)
                {
                    mUser = value;
                    continue;
                }

                if (key == PASSWORD_ARG)
                {
                    mPassword = value;
                    continue;
                }

                if (key == TOKEN_ARG)
                {
                    mToken = value;
                    continue;
                }

                if (key == SERVER_ARG)
                {
                    mServer = value;
                    continue;
                }

                if (key == CACHE_SERVER_ARG)
                {
                    mCacheServer = value;
                    continue;
                }

                if (key == CREATE_WORKSPACE_ARG)
                {
                    mWorkspaceNameToCreate = value;
                    continue;
                }

                if (key == UVCS_CONNECTION_TARGET_ARG)
                {
                    mUVCSConnectionTarget = value;
                    continue;
                }

                if (key == COMMAND_FILE_ARG)
                {
                    mCommandFile = value;
                    continue;
                }

                if (key == SLEEP_DEBUG_ARG)
                {
                    // A non-numeric value is ignored.
                    if (int.TryParse(value, out int sleepInMilliseconds))
                        mSleepInMilliseconds = sleepInMilliseconds;
                    continue;
                }
            }
        }

        /// <summary>
        /// A match stores the whole argument unchanged. The link is parsed later, through
        /// CloudDriveLink.GetWorkspace.
        /// </summary>
        bool ProcessCloudDriveLinkArgument(string arg)
        {
            if (!CloudDriveLink.IsOpenLink(arg))
                return false;

            mOpenCloudDriveLink = arg;
            return true;
        }

        /// <summary>
        /// Masks the value of --password and --token: "--token=abc" becomes "--token=****".
        /// Anything else, including null and arguments without '=', is returned as it is.
        /// </summary>
        static string HideSecret(string argument)
        {
            if (argument == null || !IsKeyValueArgument(argument))
                return argument;

            string key = ReadArgumentKey(argument);
            if (key != PASSWORD_ARG && key != TOKEN_ARG)
                return argument;

            return key + EQUALS + "****";
        }

        static bool IsKeyValueArgument(string argument)
        {
            // Requires '=' after at least one character, so "=x" is not a key-value argument and
            // ReadArguments skips it.
            return argument.IndexOf(EQUALS) > 0;
        }

        static string ReadArgumentKey(string argument)
        {
            return argument.Split(EQUALS)[0];
        }

        static string ReadArgumentValue(string argument)
        {
            // An '=' at the very end gives an empty value; for example, "--server=" yields "".
            return argument.Substring(argument.IndexOf(EQUALS) + 1);
        }

        string mClientConf = null;
        string mTokenConfPath = null;
        string mCloudRegionsConf = null;

        string mWorkingMode = null;
        string mUser = null;
        string mPassword = null;
        string mToken = null;

        string mServer = null;
        string mCacheServer = null;
        string mWorkspaceNameToCreate = null;
        string mUVCSConnectionTarget = null;
        string mOpenCloudDriveLink = null;
        string mCommandFile = null;

        bool mSkipOnboarding = false;
        bool mSkipRegisterApp = false;

        /// <summary>
        /// -1 marks that no sleep was requested; HasSleepDebug tests against it.
        /// </summary>
        int mSleepInMilliseconds = -1;

        const char EQUALS = '=';
        const string SLEEP_DEBUG_ARG = "--sleepdebug";
        const string SKIP_ONBOARDING_ARG = "--skiponboarding";
        const string SKIP_REGISTER_APP_ARG = "--skipregisterapp";

        const string CLIENT_CONF_ARG = "--clientconf";
        const string TOKENS_CONF_ARG = "--tokensconf";
        const string CLOUDREGIONS_CONF_ARG = "--cloudregionsconf";
        const string WORKING_MODE_ARG = "--workingmode";

        const string USER_ARG = "--username";
        const string PASSWORD_ARG = "--password";
        const string TOKEN_ARG = "--token";

        const string SERVER_ARG = "--server";
        const string CACHE_SERVER_ARG = "--cacheserver";
        const string COMMAND_FILE_ARG = "--command-file";

        const string CREATE_WORKSPACE_ARG = "--createworkspace";
        const string UVCS_CONNECTION_TARGET_ARG = "--uvcsconnectiontarget";

        static readonly ILog mLog = LogManager.GetLogger("CloudDriveArguments");
    }
}
