/*
 * Shows a modal dialog for picking a security user or group on a server and returns the choice as
 * UserGroupData. Select and SelectUser differ only in their texts, in whether the users/groups
 * segment control is shown, and in whether the owner entry may be added. The constructor builds
 * the table, segment control, filter box and selected-name box, then calls Refresh, which asks
 * SelectUserGroupDialogOperations to load members; the results come back through FillUsers.
 * Choosing a row copies its name into the selected-name box. OK or a double tap then validates
 * that text asynchronously into mUserData, which the caller reads after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui.WorkspaceWindow.Security;
using PlasticGui;
using static PlasticGui.WorkspaceWindow.Security.SelectUserGroupDialogOperations;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class SelectUserGroupDialog : PlasticDialog, 
        ISelectUserGroupDialog, IDisposable
    {
        internal static UserGroupData Select(
            string server, bool addOwner, Window parent)
        {
            using (SelectUserGroupDialog dlg = new SelectUserGroupDialog(
                server,
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserOrGroupDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserOrGroupDialogExplanation),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserOrGroupDialogLabel),
                showOnlyUsers: false,
                addOwner: addOwner,
                parent))
            {
                DialogResult result = dlg.ShowDialogSync<DialogResult>(parent);

                // mUserData is read after the dialog closes, whatever the result. Result is true
                // only for DialogResult.OK, so a cancelled dialog returns data with Result false.
                UserGroupData data = dlg.mUserData;
                data.Result = result == DialogResult.OK;
                return data;
            }
        }

        internal static UserGroupData SelectUser(string server, Window parent)
        {
            // Only users are listed here: the segment control is hidden and fixed to the users
            // index, and the owner is never added.
            using (SelectUserGroupDialog dlg = new SelectUserGroupDialog(
                server,
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogExplanation),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserDialogLabel),
                showOnlyUsers: true,
                addOwner: false,
                parent))
            {
                DialogResult result = dlg.ShowDialogSync<DialogResult>(parent);

                UserGroupData data = dlg.mUserData;
                data.Result = result == DialogResult.OK;
                return data;
            }
        }

        void ISelectUserGroupDialog.FillUsers(List<SecurityMember> users)
        {
            // Distinct uses SecurityMember's default equality, so a member reported twice appears
            // once. The current filter text is passed along with the new rows.
            mSecMembersTable.FillEntriesAndSelectRows(
                users.Distinct().ToList(), null, mFilterEntry.GetText());
        }

        void ISelectUserGroupDialog.SetShouldFilterOnServer()
        {
            // The flag is never cleared, so once it is set, every later Refresh passes true to
            // LoadSecurityMembers.
            mbShouldFilterOnServer = true;
        }

        void IDisposable.Dispose()
        {
            // Each Unset call mirrors a Set call in BuildComponents with the same handler and
            // translator; the table is disposed only after its handlers are removed.
            EventExceptionsCatcher.UnsetDoubleTappedEvent(
                this.mSecMembersTable.Table,
                SecMembersTable_DoubleTapped,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetSelectionChangedEvent(
                this.mSecMembersTable.Table.RowSelection,
                Selection_SelectionChanged,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                this.mCancelButton, CancelButton_Clicked, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                this.mOkButton, OkButton_Clicked, mEventsTranslator);

            mSecMembersTable.Dispose();
            mButtonGroup.Dispose();
        }

        SelectUserGroupDialog(
            string server,
            string dialogTitle,
            string dialogDescription,
            string selectedEntryLabel,
            bool showOnlyUsers,
            bool addOwner,
            Window parent) : base(parent)
        {
            // mUserData starts empty and is filled by ValidateUserGroup.Async; it is returned even
            // if validation never ran.
            mUserData = new UserGroupData(null);
            mEventsTranslator = new ProtectedEventsTranslator();

            mServer = server;
            mbAddOwner = addOwner;

            Title = dialogTitle;
            Width = DIALOG_WIDTH;

            // BuildComponents must run before SetFocus and Refresh, because they read
            // mFilterEntry, mButtonGroup and mProgressControls, which are created there.
            BuildComponents(dialogDescription, selectedEntryLabel, showOnlyUsers);

            mFilterEntry.SetFocus();

            Refresh();
        }

        void SecMembersTable_DoubleTapped(object sender, RoutedEventArgs args)
        {
            AppUiFramework.DataGrid.ProcessDataGridEvent.DoubleTapped(
                mSecMembersTable.Table, OnSecMembersTableDoubleTapped, args);
        }

        void Selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            // An empty selection leaves the selected-name text as it was, so a name typed by hand
            // or picked earlier survives a cleared selection.
            SecurityMember securityMember = mSecMembersTable.GetSelectedRow();

            if (securityMember == null)
                return;

            mSelectedEntry.Text = securityMember.Name;
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // This validates the text box, not the table selection, so a typed name that is not in
            // the list also goes to ValidateUserGroup.
            ValidateUserGroup.Async(
                mServer, mSelectedEntry.Text, mUserData, mProgressControls, this);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void OnSecMembersTableDoubleTapped()
        {
            // A double tap with no selected row does nothing. Otherwise the text box, already
            // filled by the selection handler, is validated.
            if (mSecMembersTable.GetSelectedRowsCount() == 0)
                return;

            ValidateUserGroup.Async(
                mServer, mSelectedEntry.Text, mUserData, mProgressControls, this);
        }

        void Refresh()
        {
            // Each refresh reloads members for mServer using the current segment, filter text,
            // owner flag and server-filter flag, and reports progress through mProgressControls.
            SelectUserGroupDialogOperations.LoadSecurityMembers(
                mServer,
                GetEnumSecurityMembersFromSegment(mButtonGroup.SelectedSegment),
                mFilterEntry.GetText(),
                mbAddOwner,
                mbShouldFilterOnServer,
                mProgressControls,
                this);
        }

        static EnumSecurityMembers GetEnumSecurityMembersFromSegment(int segment)
        {
            // Maps the segment index to a member kind; for example, 1 gives OnlyGroups. Any index
            // outside 0 to 2, such as -1, falls back to UsersAndGroups.
            switch (segment)
            {
                case USERS_ONLY_INDEX:
                    return EnumSecurityMembers.OnlyUsers;
                case GROUPS_ONLY_INDEX:
                    return EnumSecurityMembers.OnlyGroups;
                case USERS_AND_GROUPS_INDEX:
                    return EnumSecurityMembers.UsersAndGroups;
            }

            return EnumSecurityMembers.UsersAndGroups;
        }

        void ButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            // Changing the segment reloads the member list for the new kind.
            Refresh();
        }

        void BuildComponents(
            string dialogDescription, string selectedEntryLabel, bool showOnlyUsers)
        {
            // BuildColumns is the first argument, so it runs before the TableFilter.Filter
            // delegate can ever be called, and mColumnNames is set in time.
            mSecMembersTable = new PlasticTable<SecurityMember>(
                SecurityMembersTableDefinition.BuildColumns(),
                SecurityMembersTableDefinition.BuildCellRenderFunction(),
                SecurityMembersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<SecurityMember>.Default,
                SecurityMembersTableDefinition.BuildColumnComparers(),
                SecurityMembersTableDefinition.TableFilter.Filter,
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.Name),
                true,
                SecurityMembersTableDefinition.NAME);
            mSecMembersTable.Table.Height = TABLE_DEFAULT_HEIGHT;

            EventExceptionsCatcher.SetDoubleTappedEvent(
                this.mSecMembersTable.Table,
                SecMembersTable_DoubleTapped,
                mEventsTranslator);

            EventExceptionsCatcher.SetSelectionChangedEvent(
                this.mSecMembersTable.Table.RowSelection,
                Selection_SelectionChanged,
                mEventsTranslator);

            AddComponents(
                ControlBuilder.TextBlocks.CreateTextBlock(dialogDescription),
                CreateButtonGroupAndFilterArea(mSecMembersTable, showOnlyUsers),
                mSecMembersTable.Table,
                CreateSelectedArea(selectedEntryLabel));

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mOkButton.IsDefault = true;
            EventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked, mEventsTranslator);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            EventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked, mEventsTranslator);

            AddButtons(mOkButton, mCancelButton, null);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            // Created last because it wraps the validation area and both buttons built above;
            // Refresh and validation both report through it.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mOkButton, mCancelButton });
        }

        Panel CreateButtonGroupAndFilterArea(
            IFilterableTable filterableTable,
            bool showOnlyUsers)
        {
            mButtonGroup = ControlBuilder.ButtonGroups.CreateButtonGroup();
            // Segment order must match USERS_ONLY_INDEX, GROUPS_ONLY_INDEX and
            // USERS_AND_GROUPS_INDEX: users, then groups, then both.
            mButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserFilterToolbarItem),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectGroupFilterToolbarItem),
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserOrGroupFilterToolbarItem));

            // The initial segment is set before the change handler is attached, so it triggers no
            // Refresh during construction; the constructor calls Refresh itself.
            mButtonGroup.SelectedSegment = showOnlyUsers ?
                USERS_ONLY_INDEX : USERS_AND_GROUPS_INDEX;

            // In users-only mode the control is hidden, so the user cannot move it off
            // USERS_ONLY_INDEX.
            mButtonGroup.IsVisible = !showOnlyUsers;

            EventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                this.mButtonGroup,
                ButtonGroup_SelectedSegmentChanged,
                mEventsTranslator);

            // FilterEntry receives the table as its IFilterableTable; Refresh and FillUsers also
            // read its text.
            mFilterEntry = new FilterEntry(filterableTable, this);

            DockPanel result = new DockPanel();
            result.AddChildren(null, this.mButtonGroup, null, mFilterEntry, null);
            return result;
        }

        Panel CreateSelectedArea(string selectedEntryLabel)
        {
            mSelectedEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                SELECTED_AREA_HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(selectedEntryLabel),
                mSelectedEntry);
        }

        bool mbShouldFilterOnServer;
        UserGroupData mUserData;

        ButtonGroup mButtonGroup;
        AppUiFramework.FilterEntry mFilterEntry;

        PlasticTable<SecurityMember> mSecMembersTable;
        TextBox mSelectedEntry;

        Button mOkButton;
        Button mCancelButton;

        IProgressControls mProgressControls;
        readonly bool mbAddOwner;
        readonly string mServer;
        readonly ProtectedEventsTranslator mEventsTranslator;

        const int DIALOG_WIDTH = 730;
        const int SELECTED_AREA_HORIZONTAL_ALIGNMENT = 250;
        const int TABLE_DEFAULT_HEIGHT = 225;

        /// <summary>
        /// Indexes of the segments added in CreateButtonGroupAndFilterArea, in the order they are
        /// added.
        /// </summary>
        const int USERS_ONLY_INDEX = 0;
        const int GROUPS_ONLY_INDEX = 1;
        const int USERS_AND_GROUPS_INDEX = 2;
    }
}
