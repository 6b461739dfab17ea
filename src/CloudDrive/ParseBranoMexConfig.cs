/*
 * Reads and writes a line-based key=value settings file as a BranoMexConfig. FromFile starts from
 * the defaults and overlays each recognized, well-formed line, logging and skipping periods or
 * flags that do not parse. ToFile edits the existing lines in place, so comments, unknown keys and
 * malformed lines survive. Settings equal to their defaults, the deprecated key and an unpaused
 * flag are deleted, changed values are rewritten, and settings with no line yet are appended. Both
 * methods use TryParseSettingFromLine, so they skip the same lines: blank, starting with '#',
 * without '=', with an empty key or value, or with a second '='.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.LogWrapper;

namespace CloudDrive
{
    internal static class ParseBranoMexConfig
    {
        /// <summary>
        /// A missing file yields all defaults. When a key appears on several valid lines, the last
        /// one wins, because each match overwrites the field. The deprecated key is not read at
        /// all.
        /// </summary>
        internal static BranoMexConfig FromFile(string configFilePath)
        {
            BranoMexConfig result = new BranoMexConfig();

            if (!File.Exists(configFilePath))
                return result;

            string[] lines = File.ReadAllLines(configFilePath);

            foreach (string line in lines)
            {
                if (!TryParseSettingFromLine(line.AsSpan(), out ReadOnlySpan<char> key, out ReadOnlySpan<char> value))
                    continue;

                // SequenceEqual is an ordinal, case-sensitive comparison, so
                // 'UpdateOrganizationsPeriod=...' is not recognized and keys must be written in
                // lower case.
                if (key.SequenceEqual(UPDATE_ORGANIZATIONS_PERIOD_KEY.AsSpan()))
                {
                    // TimeSpan parsing reads a bare number as days: '120' gives 120 days, not
                    // seconds, while '00:02:00' gives two minutes.
                    if (TryParseTimeSpanSetting(UPDATE_ORGANIZATIONS_PERIOD_KEY, value, out TimeSpan timeSpan))
                    {
                        result.UpdateOrganizationsPeriod = timeSpan;
                    }

                    continue;
                }

                if (key.SequenceEqual(UPDATE_WORKSPACE_LIST_PERIOD_KEY.AsSpan()))
                {
                    if (TryParseTimeSpanSetting(UPDATE_WORKSPACE_LIST_PERIOD_KEY, value, out TimeSpan timeSpan))
                    {
                        result.UpdateWorkspaceListPeriod = timeSpan;
                    }

                    continue;
                }

                if (key.SequenceEqual(UPDATE_WORKSPACE_CONTENT_PERIOD_KEY.AsSpan()))
                {
                    if (TryParseTimeSpanSetting(UPDATE_WORKSPACE_CONTENT_PERIOD_KEY, value, out TimeSpan timeSpan))
                    {
                        result.UpdateWorkspaceContentPeriod = timeSpan;
                    }

                    continue;
                }

                if (key.SequenceEqual(CLOUD_DRIVE_PATH_KEY.AsSpan()))
                {
                    // The path is stored as the trimmed text after '=', with no further checks.
                    result.CloudDrivePath = value.ToString();
                    continue;
                }

                if (key.SequenceEqual(IS_SYNCING_PAUSED_KEY.AsSpan()))
                {
                    bool isSyncingPaused = false;

                    // bool.TryParse accepts 'true' or 'false' in any letter case; a value such as
                    // '1' is logged and ignored, so the flag stays false.
                    if (TryParseBoolSetting(IS_SYNCING_PAUSED_KEY, value, out isSyncingPaused))
                    {
                        result.IsSyncingPaused = isSyncingPaused;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the current lines first so that everything this method does not manage is written
        /// back unchanged. Managed keys whose value should be removed go into settingsToRemove, and
        /// the others go into settingsToAdd with their text.
        /// </summary>
        internal static void ToFile(
            BranoMexConfig config,
            string configFilePath)
        {
            List<string> lines = File.Exists(configFilePath) ?
                new List<string>(File.ReadAllLines(configFilePath)) : new List<string>(0);

            HashSet<string> settingsToRemove = new HashSet<string>();

            Dictionary<string, string> settingsToAdd = new Dictionary<string, string>();

            // Always scheduled for removal, so any old updateperiod line disappears on the next
            // save.
            settingsToRemove.Add(DEPRECATED_UPDATE_PERIOD_KEY);

            // A null or empty path is neither added nor removed, so an existing clouddrivepath
            // line is left as it is.
            if (!string.IsNullOrEmpty(config.CloudDrivePath))
            {
                settingsToAdd.Add(CLOUD_DRIVE_PATH_KEY, config.CloudDrivePath);
            }

            // A default value is deleted from the file rather than written, so a saved file holds
            // only the periods that were overridden.
            if (config.UpdateOrganizationsPeriod.Equals(BranoMexConfig.DEFAULT_UPDATE_ORGANIZATIONS_PERIOD))
            {
                settingsToRemove.Add(UPDATE_ORGANIZATIONS_PERIOD_KEY);
            }
            else
            {
                // TimeSpan.ToString uses the constant format, so 90 seconds is written as
                // '00:01:30', which FromFile parses back to the same value.
                settingsToAdd.Add(
                    UPDATE_ORGANIZATIONS_PERIOD_KEY,
                    config.UpdateOrganizationsPeriod.ToString());
            }

            if (config.UpdateWorkspaceListPeriod.Equals(BranoMexConfig.DEFAULT_UPDATE_WORKSPACE_LIST_PERIOD))
            {
                settingsToRemove.Add(UPDATE_WORKSPACE_LIST_PERIOD_KEY);
            }
            else
            {
                settingsToAdd.Add(
                    UPDATE_WORKSPACE_LIST_PERIOD_KEY,
                    config.UpdateWorkspaceListPeriod.ToString());
            }

            if (config.UpdateWorkspaceContentPeriod.Equals(
                    BranoMexConfig.DEFAULT_UPDATE_WORKSPACE_CONTENT_PERIOD))
            {
                settingsToRemove.Add(UPDATE_WORKSPACE_CONTENT_PERIOD_KEY);
            }
            else
            {
                settingsToAdd.Add(
                    UPDATE_WORKSPACE_CONTENT_PERIOD_KEY,
                    config.UpdateWorkspaceContentPeriod.ToString());
            }

            // Only true is persisted, written as 'true'; false is the default, so its line is
            // removed.
            if (!config.IsSyncingPaused)
            {
                settingsToRemove.Add(IS_SYNCING_PAUSED_KEY);
            }
            else
            {
                settingsToAdd.Add(
                    IS_SYNCING_PAUSED_KEY,
                    config.IsSyncingPaused.ToString().ToLowerInvariant());
            }

            // Walking backwards lets RemoveAt delete a line without shifting the indexes still to
            // visit. Every occurrence of a key in settingsToRemove is deleted. For a key in
            // settingsToAdd, only the last occurrence is updated, because the key is removed from
            // settingsToAdd at that first match, and earlier duplicates are kept unchanged.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                string line = lines[i];

                if (!TryParseSettingFromLine(line.AsSpan(), out ReadOnlySpan<char> key, out ReadOnlySpan<char> value))
                    continue;

                string keyString = key.ToString();

                if (settingsToRemove.Contains(keyString))
                {
                    lines.RemoveAt(i);
                    continue;
                }

                if (!settingsToAdd.TryGetValue(keyString, out string valueToAdd))
                    continue;

                // Removing the key here marks it as already present, so it is not appended again
                // below.
                settingsToAdd.Remove(keyString);

                // The parsed value is trimmed, so a line such as 'issyncingpaused = true' matches
                // 'true' and keeps its original spacing.
                if (value.Equals(valueToAdd.AsSpan(), StringComparison.Ordinal))
                    continue;

                // A rewritten line loses any original spacing around '='.
                lines[i] = keyString + "=" + valueToAdd;
            }

            if (settingsToAdd.Count == 0)
            {
                File.WriteAllLines(configFilePath, lines);
                return;
            }

            // Each setting left here had no usable line in the file and goes at the end.
            foreach (KeyValuePair<string, string> setting in settingsToAdd)
            {
                lines.Add(setting.Key + "=" + setting.Value);
            }

            File.WriteAllLines(configFilePath, lines);
        }

        /// <summary>
        /// On failure, logs the setting name and the raw text. The out value is then TimeSpan.Zero,
        /// but callers use it only when true is returned.
        /// </summary>
        static bool TryParseTimeSpanSetting(
            string settingName,
            ReadOnlySpan<char> storedValue,
            out TimeSpan timeSpan)
        {
            if (TimeSpan.TryParse(storedValue, out timeSpan))
                return true;

            mLog.WarnFormat(
                "Invalid value for {0} ('{1}') setting. Skipped",
                settingName, storedValue.ToString());

            return false;
        }
    
        static bool TryParseBoolSetting(
            string settingName,
            ReadOnlySpan<char> storedValue,
            out bool result)
        {
            if (bool.TryParse(storedValue, out result))
                return true;

            mLog.WarnFormat(
                "Invalid value for {0} ('{1}') setting. Skipped",
                settingName, storedValue.ToString());

            return false;
        }

        /// <summary>
        /// Trims the line, splits it at the first '=' and trims both sides. For example, '
        /// clouddrivepath = D:\Drive ' gives key 'clouddrivepath' and value 'D:\Drive', and 'a=b=c'
        /// is rejected. The returned spans point into the given line.
        /// </summary>
        static bool TryParseSettingFromLine(
            ReadOnlySpan<char> line,
            out ReadOnlySpan<char> key,
            out ReadOnlySpan<char> value)
        {
            // Both out spans must be set before any early return.
            key = value = default;

            line = line.Trim();

            if (line.IsEmpty)
                return false;

            // Only a '#' as the first non-blank character marks a comment; a '#' later in the line
            // is part of the key or value.
            if (line[0] == '#')
                return false;

            // IndexOf finds the first '='; the check below rejects any further '='.
            int equalIndex = line.IndexOf("=".AsSpan());

            if (equalIndex == -1)
                return false;

            key = line.Slice(0, equalIndex).Trim();
            value = line.Slice(equalIndex + 1).Trim();

            // A rejected line is skipped by FromFile and kept as it is by ToFile.
            return !key.IsEmpty && !value.IsEmpty && value.IndexOf("=".AsSpan()) == -1;
        }

        static readonly ILog mLog = LogManager.GetLogger("CloudDrive");

        /// <summary>
        /// Used only by ToFile, which deletes this key on every save.
        /// </summary>
        const string DEPRECATED_UPDATE_PERIOD_KEY = "updateperiod";
        const string UPDATE_ORGANIZATIONS_PERIOD_KEY = "updateorganizationsperiod";
        const string UPDATE_WORKSPACE_LIST_PERIOD_KEY = "updateworkspacelistperiod";
        const string UPDATE_WORKSPACE_CONTENT_PERIOD_KEY = "updateworkspacecontentperiod";
        const string CLOUD_DRIVE_PATH_KEY = "clouddrivepath";
        const string IS_SYNCING_PAUSED_KEY = "issyncingpaused";
    }
}
