// Stand-in for the maker's PlasticGui security dialogs' logic: loading the users and groups a
// server knows, the column texts of a member, and checking a typed name against the server.
// The server is the stand-in store's (StandInServer.StandInUsers). Work runs off the UI thread;
// the dialog is called back on it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Threading;

using AppUiFramework;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Security
{
    public interface ISelectUserGroupDialog
    {
        void FillUsers(List<SecurityMember> users);
        void SetShouldFilterOnServer();
    }

    /// <summary>
    /// The user or group chosen in the dialog; Result tells whether the dialog was accepted.
    /// </summary>
    public class UserGroupData
    {
        public bool Result { get; set; }
        public SEID User { get; set; }

        public UserGroupData(SEID user)
        {
            User = user;
        }
    }

    public static class SelectUserGroupDialogOperations
    {
        public enum EnumSecurityMembers { OnlyUsers, OnlyGroups, UsersAndGroups }

        /// <summary>
        /// Lists the server's users and/or groups (with the owner entry first when asked); when
        /// the filtering is on the server, only those whose name holds the filter text.
        /// </summary>
        public static void LoadSecurityMembers(
            string server,
            EnumSecurityMembers kind,
            string filterText,
            bool addOwner,
            bool filterOnServer,
            IProgressControls progressControls,
            ISelectUserGroupDialog dialog)
        {
            progressControls.ShowProgress("Loading users and groups...");

            Run(() =>
            {
                List<SecurityMember> result = new List<SecurityMember>();

                if (addOwner)
                    result.Add(new SecurityMember(SEIDConsts.OWNER_SEID_NAME, false));

                List<StandInUsers.Member> members = new List<StandInUsers.Member>();
                if (kind != EnumSecurityMembers.OnlyGroups)
                    members.AddRange(StandInUsers.GetUsers());
                if (kind != EnumSecurityMembers.OnlyUsers)
                    members.AddRange(StandInUsers.GetGroups());

                foreach (StandInUsers.Member member in members)
                {
                    if (filterOnServer && !string.IsNullOrEmpty(filterText) &&
                        !member.Name.Contains(filterText, StringComparison.OrdinalIgnoreCase))
                        continue;

                    result.Add(new SecurityMember(member.Name, member.IsGroup));
                }

                return result;
            },
            result =>
            {
                progressControls.HideProgress();
                dialog.FillUsers(result);
            },
            progressControls);
        }

        internal static void Run<T>(Func<T> work, Action<T> after, IProgressControls progressControls)
        {
            Task.Run(work).ContinueWith(task => Dispatcher.UIThread.Post(() =>
            {
                if (task.Exception == null)
                {
                    after(task.Result);
                    return;
                }

                progressControls.HideProgress();
                progressControls.ShowError(task.Exception.GetBaseException().Message);
            }));
        }
    }

    public static class ValidateUserGroup
    {
        /// <summary>
        /// Checks the name against the server: a known user or group (or the owner entry) is put
        /// in the data and the dialog closes with OK; otherwise the error is shown and the dialog
        /// stays open.
        /// </summary>
        public static void Async(
            string server,
            string name,
            UserGroupData data,
            IProgressControls progressControls,
            IPlasticDialogCloser dialogCloser)
        {
            progressControls.ShowProgress("Checking the user or group...");

            SelectUserGroupDialogOperations.Run(() =>
            {
                if (name != null && name.Trim() == SEIDConsts.OWNER_SEID_NAME)
                    return new SEID(SEIDConsts.OWNER_SEID_NAME, false);

                StandInUsers.Member member = StandInUsers.FindByName(name);
                return member == null ? null : new SEID(member.Id, member.IsGroup);
            },
            seid =>
            {
                progressControls.HideProgress();

                if (seid == null)
                {
                    progressControls.ShowError(string.IsNullOrWhiteSpace(name) ?
                        "Type or choose a user or group." :
                        string.Format("The server {0} has no user or group named '{1}'.", server, name.Trim()));
                    return;
                }

                data.User = seid;
                dialogCloser.CloseDialog();
            },
            progressControls);
        }
    }

    public static class SecurityMemberView
    {
        /// <summary>
        /// The member's name, or its kind ("User" or "Group"), by the column's localized title.
        /// </summary>
        public static string GetColumnText(string columnName, SecurityMember member)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.Type))
                return member.IsGroup ? "Group" : "User";

            return member.Name;
        }
    }
}
