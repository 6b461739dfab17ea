/*
 * Lets the user create a workspace that is either tied to a cloud repository and branch or has no
 * connection, then reports the outcome to the host through INotify. The constructor builds the
 * controls and calls ClientConfig.InitForCloudDrive for the server and user. It then reads the
 * repository list on a modal waiter. Selecting a repository fetches that repository's main branch
 * and a proposed workspace name. The two radio selectors enable or disable the repository combo
 * box and branch button, and the combo box's IsEnabled state records which mode is active. Create
 * hands the collected data to the CreateWorkspace operation, which calls back through Success or
 * Error; Go Back resets the client configuration and returns to an earlier panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using static CloudDrive.Welcome.Operations.CreateWorkspace;
using static Codice.Client.Common.Threading.ExceptionsHandler;
using static Codice.Client.Common.Threading.ThreadWaiter;
using static PlasticAvalonia.Ui.PanelPacker;
using static PlasticAvalonia.Ui.ProgressControlsForDialogs;
using static AppUiFramework.EntriesPacker;
using static PlasticGui.Plastic;
using static PlasticGui.CreateWorkspaceDialogUserAssistant;
using static PlasticGui.PlasticLocalization.Name;
using static PlasticGui.PlasticLocalization;

namespace CloudDrive.Welcome
{
    /// <summary>
    /// Implements the CreateWorkspace operation's INotify so that Run can report success or failure
    /// back to this panel.
    /// </summary>
    internal class CreateWorkspacePanel : DockPanel, Welcome.Operations.CreateWorkspace.INotify
    {
        /// <summary>
        /// BuildComponents must run before LoadRepositoriesInComboBox, because the load reads
        /// mProgressControls and the controls that BuildComponents assigns. Passing those fields
        /// before they are set would hand the load nulls.
        /// </summary>
        internal CreateWorkspacePanel(
            string user,
            string organization,
            string cloudServer,
            List<string> organizations,
            Codice.Client.Common.CmConnection cmConnection,
            Window parentWindow,
            GuiHelpEvents guiHelpEvents,
            INotify notify)
        {
            mUser = user;
            mOrganization = organization;
            mCloudServer = cloudServer;

            mOrganizations = organizations;
            mCmConnection = cmConnection;

            mParentWindow = parentWindow;
            mGuiHelpEvents = guiHelpEvents;
            mNotify = notify;

            // The assistant is built from the full workspace array. Later it receives repository
            // and branch changes and supplies the proposed workspace name.
            mCreateWorkspaceDialogUserAssistant = ForWkName(
                API.GetAllWorkspacesArray());

            BuildComponents(
                mOrganization,
                mCloudServer,
                mParentWindow);

            ClientConfig.InitForCloudDrive(
                cloudServer, user);

            LoadRepositoriesInComboBox(
                mCloudServer,
                mProgressControls,
                mWithUvcsConnectionSelectorPanel,
                mWithoutConnectionSelectorPanel,
                mUvcsConnectionEntriesPanel,
                mRepositoriesComboBox,
                mChooseBranchButton,
                mWorkspaceNameTextBox);
        }

        /// <summary>
        /// Unhooks every handler that was attached through EventExceptionsCatcher, using the same
        /// mEventsTranslator instance. The class does not declare IDisposable, so a using block
        /// will not run this; the host has to call it explicitly.
        /// </summary>
        internal void Dispose()
        {
            mWithUvcsConnectionSelectorPanel.Dispose();
            mWithoutConnectionSelectorPanel.Dispose();
            mCollaboratorsPanel.Dispose();

            EventExceptionsCatcher.UnsetSelectionChangedEvent(
                mRepositoriesComboBox, RepositoriesComboBox_Changed, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mChooseBranchButton, ChooseBranchButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mCreateButton, CreateButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mGoBackButton, GoBackButton_Click, mEventsTranslator);
        }

        /// <summary>
        /// On success the panel does no further work and passes its organization on to the next
        /// welcome step.
        /// </summary>
        void Welcome.Operations.CreateWorkspace.INotify.Success()
        {
            mNotify.ContinueToSelectCloudDrivePath(mOrganization);
        }

        /// <summary>
        /// The operation's error message appears in the validation area managed by
        /// mProgressControls.
        /// </summary>
        void Welcome.Operations.CreateWorkspace.INotify.Error(string message)
        {
            mProgressControls.ShowError(message);
        }

        /// <summary>
        /// Runs when the user picks a repository and also when LoadRepositoriesInComboBox sets
        /// SelectedIndex to 0. The selection is stored in mSelectedRepInfo before its main branch
        /// is loaded into the text boxes.
        /// </summary>
        void RepositoriesComboBox_Changed(object sender, EventArgs e)
        {
            if (mRepositoriesComboBox.SelectedItem == null)
                return;

            mSelectedRepInfo = (RepositoryInfo)mRepositoriesComboBox.SelectedItem;

            if (mSelectedRepInfo == null)
                return;

            LoadMainBranchForRepoInTextBoxes(
                mSelectedRepInfo,
                mCreateWorkspaceDialogUserAssistant,
                mProgressControls,
                mBranchNameTextBox,
                mWorkspaceNameTextBox);
        }

        /// <summary>
        /// This is async void, so any exception that escapes would not reach a caller; the catch
        /// sends it to GUIExceptionHandler. It does nothing until a repository has been selected.
        /// </summary>
        async void ChooseBranchButton_Click(object sender, EventArgs e)
        {
            if (mSelectedRepInfo == null)
                return;

            try
            {
                // For example, this produces "find branch on repository 'R'", where R is the
                // repository spec string.
                string taskDescription = string.Format(
                    "{0} on repository '{1}'",
                    "find branch",
                    mSelectedRepInfo.GetRepSpec());

                BranchInfo branchInfo = await PlasticAvalonia.WorkspaceWindow.ExplorerDialogs.
                    BranchesExplorerDialog.AskForBranchAsync(
                        mParentWindow,
                        taskDescription,
                        mGuiHelpEvents);

                // A null result from the dialog leaves the earlier branch and the text boxes
                // unchanged.
                if (branchInfo == null)
                    return;

                mSelectedBranchInfo = branchInfo;

                UpdateBranchAndWorkspaceTextBoxes(
                    mSelectedRepInfo,
                    mSelectedBranchInfo,
                    mCreateWorkspaceDialogUserAssistant,
                    mBranchNameTextBox,
                    mWorkspaceNameTextBox);
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Clears any earlier error first. mSelectedRepInfo and mSelectedBranchInfo keep their
        /// values after a switch to the no-connection mode. The IsChecked test is therefore what
        /// stops them reaching the operation: both are sent as null unless the connected option is
        /// checked.
        /// </summary>
        void CreateButton_Click(object sender, EventArgs e)
        {
            mProgressControls.ShowError(string.Empty);

            Run(new Welcome.Operations.CreateWorkspace.Data(
                    mUser,
                    mCloudServer,
                    mWorkspaceNameTextBox.Text,
                    mWithUvcsConnectionSelectorPanel.IsChecked() ? mSelectedRepInfo : null,
                    mWithUvcsConnectionSelectorPanel.IsChecked() ? mSelectedBranchInfo : null,
                    mCollaboratorsPanel.GetCollaborators()),
                mCmConnection,
                new Operations.SaveConfiguration(),
                mProgressControls,
                this);
        }

        /// <summary>
        /// Reset undoes the ClientConfig.InitForCloudDrive call made in the constructor. A null
        /// organization list sends the user back to sign-in; otherwise the organization selection
        /// panel gets back the same user and list.
        /// </summary>
        void GoBackButton_Click(object sender, EventArgs e)
        {
            ClientConfig.Reset();

            if (mOrganizations == null)
            {
                mNotify.GoBackToSignInPanel();
                return;
            }

            mNotify.GoBackToSelectOrganizationPanel(mUser, mOrganizations);
        }

        /// <summary>
        /// The combo box being enabled already means connected mode is active, so choosing it again
        /// does nothing. When connected mode is restored, the workspace name the user had typed
        /// before leaving it comes back, provided one was saved.
        /// </summary>
        void OnWorkspaceWithUvcsConnectionTypeSelected(
            RadioButtonSelectorPanel sender)
        {
            if (mRepositoriesComboBox.IsEnabled)
                return;

            mWithUvcsConnectionSelectorPanel.SetChecked(true);
            mWithoutConnectionSelectorPanel.SetChecked(false);

            EnableUvcsConnectionControls(
                mUvcsConnectionEntriesPanel,
                mRepositoriesComboBox,
                mChooseBranchButton);

            if (!string.IsNullOrEmpty(mLastUvcsWorkspaceName))
                mWorkspaceNameTextBox.Text = mLastUvcsWorkspaceName;

            mRepositoriesComboBox.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }

        /// <summary>
        /// If the combo box is already disabled, no-connection mode is already active and nothing
        /// is done.
        /// </summary>
        void OnWorkspaceWithoutConnectionTypeSelected(
            RadioButtonSelectorPanel sender)
        {
            if (!mRepositoriesComboBox.IsEnabled)
                return;

            mWithUvcsConnectionSelectorPanel.SetChecked(false);
            mWithoutConnectionSelectorPanel.SetChecked(true);

            DisableUvcsConnectionControls(
                mUvcsConnectionEntriesPanel,
                mRepositoriesComboBox,
                mChooseBranchButton);

            // Saves the connected-mode name so OnWorkspaceWithUvcsConnectionTypeSelected can
            // restore it, then clears the field for a name the user types.
            mLastUvcsWorkspaceName = mWorkspaceNameTextBox.Text;
            mWorkspaceNameTextBox.Text = string.Empty;

            mWorkspaceNameTextBox.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }

        /// <summary>
        /// This is an instance method because the worker delegate writes mSelectedBranchInfo and
        /// the after-delegate reads it. If GetMainBranch throws, the assignment never happens, so
        /// the field keeps its earlier value. The exception is displayed and the text boxes stay as
        /// they were.
        /// </summary>
        void LoadMainBranchForRepoInTextBoxes(
            RepositoryInfo selectedRepInfo,
            CreateWorkspaceDialogUserAssistant userAssistant,
            PlasticGui.IProgressControls progressControls,
            TextBox branchNameTextBox,
            TextBox workspaceNameTextBox)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgressLoadingBranchForRepo));

            var waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mSelectedBranchInfo = API.GetMainBranch(selectedRepInfo.GetRepSpec());
                },
                /*afterOperationDelegate*/ delegate()
                {
                    // Progress is hidden before the exception check so that it is cleared on both
                    // the failure path and the success path.
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        DisplayException(waiter.Exception);
                        return;
                    }

                    UpdateBranchAndWorkspaceTextBoxes(
                        selectedRepInfo, mSelectedBranchInfo, userAssistant,
                        branchNameTextBox, workspaceNameTextBox);
                });
        }

        /// <summary>
        /// The local repositories list is shared by both waiter delegates. The worker fills it, and
        /// the after-delegate reads it on completion. The after-delegate only reaches the Count
        /// check when no exception occurred, so the list is set by then.
        /// </summary>
        static void LoadRepositoriesInComboBox(
            string cloudServer,
            PlasticGui.IProgressControls progressControls,
            RadioButtonSelectorPanel withUvcsConnectionSelectorPanel,
            RadioButtonSelectorPanel withoutConnectionSelectorPanel,
            Panel uvcsConnectionEntriesPanel,
            ComboBox repositoriesComboBox,
            Button chooseBranchButton,
            TextBox workspaceNameTextBox)
        {
            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ProgressReadingRepositories));

            var waiter = ThreadWaiter.GetModalWaiter();
            List<RepositoryInfo> repositories = null;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Results are sorted by name, so the combo box lists repositories
                    // alphabetically and index 0 is the first name in that order.
                    repositories = API.GetAllRepositories(cloudServer, true)
                        .Cast<RepositoryInfo>()
                        .OrderBy(x => x.Name)
                        .ToList();
                },
                /*afterOperationDelegate*/ delegate()
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        DisplayException(waiter.Exception);
                        return;
                    }

                    // With no repositories, the panel switches to no-connection mode and disables
                    // the connected radio button. A tooltip on it explains why, and focus moves
                    // straight to the workspace name.
                    if (repositories.Count == 0)
                    {
                        withUvcsConnectionSelectorPanel.SetChecked(false);
                        withoutConnectionSelectorPanel.SetChecked(true);
                        withUvcsConnectionSelectorPanel.RadioButton.IsEnabled = false;
                        ToolTip.SetTip(withUvcsConnectionSelectorPanel, PlasticLocalization.
                            GetString(PlasticLocalization.Name.WorkspaceWithoutConnectionNoRepository));
                        DisableUvcsConnectionControls(
                            uvcsConnectionEntriesPanel,
                            repositoriesComboBox,
                            chooseBranchButton);
                        workspaceNameTextBox.Focus(Avalonia.Input.NavigationMethod.Unspecified);
                        return;
                    }

                    repositoriesComboBox.ItemsSource = repositories;

                    // Setting index 0 raises SelectionChanged, which runs
                    // RepositoriesComboBox_Changed. That loads the first repository's main branch
                    // and a proposed name without any user action.
                    repositoriesComboBox.SelectedIndex = 0;

                    EnableUvcsConnectionControls(
                        uvcsConnectionEntriesPanel,
                        repositoriesComboBox,
                        chooseBranchButton);

                    repositoriesComboBox.Focus(Avalonia.Input.NavigationMethod.Unspecified);
                });
        }

        /// <summary>
        /// The assistant receives the repository name, the shortened branch name and the current
        /// text, and then supplies a proposed name. The text box stores the full branch name, not
        /// the shortened one. SelectAll means the next keystroke replaces the proposal.
        /// </summary>
        static void UpdateBranchAndWorkspaceTextBoxes(
            RepositoryInfo selectedRepInfo,
            BranchInfo selectedBranchInfo,
            CreateWorkspaceDialogUserAssistant userAssistant,
            TextBox branchNameTextBox,
            TextBox workspaceNameTextBox)
        {
            userAssistant.RepositoryAndBranchChanged(
                selectedRepInfo.Name,
                PlasticGui.WorkspaceWindow.Topbar.GetShorten.BranchName(selectedBranchInfo.Name),
                workspaceNameTextBox.Text);

            branchNameTextBox.Text = selectedBranchInfo.Name;

            workspaceNameTextBox.Text = userAssistant.GetProposedWorkspaceName();
            workspaceNameTextBox.SelectAll();

            workspaceNameTextBox.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }

        /// <summary>
        /// Enabling the combo box also switches the mode guard in the radio handlers to connected.
        /// The explanatory tooltip is removed once the controls can be used.
        /// </summary>
        static void EnableUvcsConnectionControls(
            Panel uvcsConnectionEntriesPanel,
            ComboBox repositoriesComboBox,
            Button chooseBranchButton)
        {
            repositoriesComboBox.IsEnabled = true;
            chooseBranchButton.IsEnabled = true;
            ToolTip.SetTip(uvcsConnectionEntriesPanel, null);
        }

        /// <summary>
        /// Disabling the combo box is what marks no-connection mode for the radio handlers. The
        /// tooltip tells the user why the repository and branch entries are unavailable.
        /// </summary>
        static void DisableUvcsConnectionControls(
            Panel uvcsConnectionEntriesPanel,
            ComboBox repositoriesComboBox,
            Button chooseBranchButton)
        {
            repositoriesComboBox.IsEnabled = false;
            chooseBranchButton.IsEnabled = false;
            ToolTip.SetTip(uvcsConnectionEntriesPanel, PlasticLocalization.
                GetString(PlasticLocalization.Name.ChooseOptionNeedsUvcsConnection));
        }

        /// <summary>
        /// The three sections are created first so that every field listed in the array is assigned
        /// before mProgressControls is built. Moving that construction earlier would put nulls in
        /// the control list.
        /// </summary>
        void BuildComponents(
            string organization,
            string cloudServer,
            Window parentWindow)
        {
            var validationArea = new PlasticAvalonia.Ui.ValidationArea();

            DockPanelExtensions.AddChildren(
                this,
                CreateHeaderPanel(organization),
                null,
                CreateContentPanel(cloudServer, parentWindow),
                null,
                CreateValidationAndButtonsPanel(validationArea));

            // mProgressControls gets the validation area's progress indicator and label, plus the
            // interactive controls listed here.
            mProgressControls = new PlasticAvalonia.Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[]
                {
                    mWithoutConnectionSelectorPanel,
                    mWithUvcsConnectionSelectorPanel,
                    mRepositoriesComboBox,
                    mChooseBranchButton,
                    mWorkspaceNameTextBox,
                    mCollaboratorsPanel,
                    mGoBackButton,
                    mCreateButton
                });
        }

        Panel CreateHeaderPanel(string organization)
        {
            StackPanel result = new StackPanel();

            // The title is formatted with the organization name.
            TextBlock titleLabel = TextBlocks.CreateTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateWorkspaceTitle, organization));
            titleLabel.VerticalAlignment = VerticalAlignment.Center;

            TextBlock instructionsLabel = TextBlocks.CreateMultilineTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateWorkspaceInstructions));
            instructionsLabel.Margin = new Avalonia.Thickness(0, 5, 0, 10);
            instructionsLabel.VerticalAlignment = VerticalAlignment.Center;

            result.Children.Add(titleLabel);
            result.Children.Add(instructionsLabel);

            return result;
        }

        /// <summary>
        /// The controls assigned here are needed later by BuildComponents, Dispose and the event
        /// handlers.
        /// </summary>
        Panel CreateContentPanel(string cloudServer, Window parentWindow)
        {
            StackPanel result = new StackPanel();

            mUvcsConnectionEntriesPanel = CreateUvcsConnectionPanel();

            mCollaboratorsPanel = new CollaboratorsPanel(cloudServer, parentWindow);
            mCollaboratorsPanel.Margin = new Avalonia.Thickness(185, 0, 0, 0);

            AddComponents(result,
                CreateWorkspaceTypeSelectorPanel(),
                mUvcsConnectionEntriesPanel,
                CreateWorkspaceNamePanel(),
                mCollaboratorsPanel);

            return result;
        }

        /// <summary>
        /// Two equal star columns split the width evenly between the selectors. Connected mode
        /// starts checked, although its controls stay disabled until the repository load enables
        /// them.
        /// </summary>
        Panel CreateWorkspaceTypeSelectorPanel()
        {
            Grid result = new Grid();

            result.VerticalAlignment = VerticalAlignment.Top;
            result.Margin = new Avalonia.Thickness(20, 10, 0, 10);

            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            mWithUvcsConnectionSelectorPanel = new RadioButtonSelectorPanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceWithUvcsConnection),
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceWithUvcsConnectionTip),
                OnWorkspaceWithUvcsConnectionTypeSelected);

            mWithoutConnectionSelectorPanel = new RadioButtonSelectorPanel(
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceWithoutConnection),
                PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceWithoutConnectionTip),
                OnWorkspaceWithoutConnectionTypeSelected);

            Grid.SetColumn(mWithUvcsConnectionSelectorPanel, 0);
            Grid.SetColumn(mWithoutConnectionSelectorPanel, 1);

            mWithoutConnectionSelectorPanel.Margin = new Avalonia.Thickness(20, 0, 0, 0);

            result.Children.Add(mWithUvcsConnectionSelectorPanel);
            result.Children.Add(mWithoutConnectionSelectorPanel);

            mWithUvcsConnectionSelectorPanel.SetChecked(true);
            mWithoutConnectionSelectorPanel.SetChecked(false);

            return result;
        }

        Panel CreateUvcsConnectionPanel()
        {
            Grid result = new Grid();

            result.Margin = new Avalonia.Thickness(115, 0, 0, 0);

            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            Panel repoArea = CreateTargetRepositoryArea();
            Panel branchArea = CreateTargetBranchArea();

            Grid.SetColumn(repoArea, 0);
            Grid.SetColumn(branchArea, 1);

            branchArea.Margin = new Avalonia.Thickness(10, 0, 0, 0);

            result.Children.Add(repoArea);
            result.Children.Add(branchArea);

            return result;
        }

        /// <summary>
        /// The combo box starts disabled, and only LoadRepositoriesInComboBox or the connected
        /// selector enables it. The item template shows each RepositoryInfo by its Name.
        /// </summary>
        Panel CreateTargetRepositoryArea()
        {
            DockPanel result = new DockPanel();

            TextBlock repLabel = TextBlocks.CreateLabelTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.WorkspaceRepository));
            repLabel.VerticalAlignment = VerticalAlignment.Center;

            mRepositoriesComboBox = ComboBoxes.CreateComboBox(false);

            EventExceptionsCatcher.SetSelectionChangedEvent(
                mRepositoriesComboBox, RepositoriesComboBox_Changed, mEventsTranslator);

            mRepositoriesComboBox.IsEnabled = false;

            mRepositoriesComboBox.Margin = new Avalonia.Thickness(5, 0, 0, 0);

            mRepositoriesComboBox.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<RepositoryInfo>(
                (repInfo, _) => CreateRepInfoComboBoxItem(repInfo), supportsRecycling: false);

            DockPanelExtensions.AddChildren(result, null, repLabel, mRepositoriesComboBox, null, null);

            return result;
        }

        /// <summary>
        /// The branch text box is always disabled and only displays a value. It changes only
        /// through the main-branch load or the choose-branch dialog.
        /// </summary>
        Panel CreateTargetBranchArea()
        {
            DockPanel result = new DockPanel();

            TextBlock branchLabel = TextBlocks.CreateLabelTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.ChoosePanelBranch));
            branchLabel.VerticalAlignment = VerticalAlignment.Center;

            mBranchNameTextBox = TextBoxes.CreateTextBox();
            mBranchNameTextBox.IsEnabled = false;

            mBranchNameTextBox.Margin = new Avalonia.Thickness(5, 0);

            mChooseBranchButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.ChooseButtonChoose));
            mChooseBranchButton.IsEnabled = false;

            EventExceptionsCatcher.SetClickEvent(mChooseBranchButton, ChooseBranchButton_Click, mEventsTranslator);

            DockPanelExtensions.AddChildren(result, null, branchLabel, mBranchNameTextBox,
                mChooseBranchButton, null);

            return result;
        }

        /// <summary>
        /// HORIZONTAL_ALIGNMENT is passed through to CreateEntriesHPanel together with the label
        /// and the name text box.
        /// </summary>
        Panel CreateWorkspaceNamePanel()
        {
            mWorkspaceNameTextBox = TextBoxes.CreateTextBox();

            return CreateEntriesHPanel(HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateLabelTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NewWorkspaceName)),
                mWorkspaceNameTextBox);
        }

        /// <summary>
        /// Create is the default button, so pressing Enter triggers it. Both buttons get a minimum
        /// width of 100 before their widths are made uniform.
        /// </summary>
        Panel CreateValidationAndButtonsPanel(
            PlasticAvalonia.Ui.ValidationArea validationArea)
        {
            mGoBackButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GoBackButton));
            EventExceptionsCatcher.SetClickEvent(mGoBackButton, GoBackButton_Click, mEventsTranslator);

            mCreateButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceBtn));
            mCreateButton.IsDefault = true;
            EventExceptionsCatcher.SetClickEvent(mCreateButton, CreateButton_Click, mEventsTranslator);

            mGoBackButton.MinWidth = mCreateButton.MinWidth = 100;

            AppUiFramework.Controls.UniformControlWidth.
                MakeUniformWidths(new [] { mGoBackButton, mCreateButton });

            validationArea.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            Panel buttonsPanel = CreateRightAlignedButtonsPanel();

            AppUiFramework.PlasticDialog.AddButtonsToPanelInSpecificOrder(
                buttonsPanel, new [] { mGoBackButton, mCreateButton });

            var result = new DockPanel();

            DockPanelExtensions.AddChildren(result,
                null,
                validationArea,
                null,
                buttonsPanel,
                null);

            return result;
        }

        /// <summary>
        /// A null item produces no visual. Otherwise the item is a vertically centred text block
        /// showing the repository name.
        /// </summary>
        static Control CreateRepInfoComboBoxItem(RepositoryInfo repInfo)
        {
            if (repInfo == null)
                return null;

            TextBlock result = TextBlocks.CreateTextBlock(repInfo.Name);
            result.VerticalAlignment = VerticalAlignment.Center;

            return result;
        }

        /// <summary>
        /// Implemented by the host that moves between welcome panels. Each method is one way of
        /// leaving this panel.
        /// </summary>
        internal interface INotify
        {
            void GoBackToSignInPanel();
            void GoBackToSelectOrganizationPanel(string user, List<string> organizations);
            void ContinueToSelectCloudDrivePath(string organization);
        }

        /// <summary>
        /// Set by RepositoriesComboBox_Changed. It keeps its value when the user switches to
        /// no-connection mode.
        /// </summary>
        RepositoryInfo mSelectedRepInfo;
        /// <summary>
        /// Set by the main-branch load or by the choose-branch dialog. Like the repository field,
        /// it persists across mode switches.
        /// </summary>
        BranchInfo mSelectedBranchInfo;
        /// <summary>
        /// Holds the name typed in connected mode while the user is in no-connection mode.
        /// </summary>
        string mLastUvcsWorkspaceName;

        RadioButtonSelectorPanel mWithoutConnectionSelectorPanel;
        RadioButtonSelectorPanel mWithUvcsConnectionSelectorPanel;

        Panel mUvcsConnectionEntriesPanel;
        ComboBox mRepositoriesComboBox;
        TextBox mBranchNameTextBox;
        Button mChooseBranchButton;
        TextBox mWorkspaceNameTextBox;
        CollaboratorsPanel mCollaboratorsPanel;
        Button mGoBackButton;
        Button mCreateButton;

        /// <summary>
        /// Assigned in BuildComponents. It shows progress during loads and receives errors from the
        /// create operation.
        /// </summary>
        PlasticGui.IProgressControls mProgressControls;

        readonly string mUser;
        readonly string mOrganization;
        readonly string mCloudServer;
        /// <summary>
        /// Null means the user came from sign-in rather than from organization selection, and
        /// GoBackButton_Click relies on this.
        /// </summary>
        readonly List<string> mOrganizations;
        readonly CmConnection mCmConnection;

        readonly Window mParentWindow;
        readonly GuiHelpEvents mGuiHelpEvents;

        readonly CreateWorkspacePanel.INotify mNotify;
        readonly PlasticGui.CreateWorkspaceDialogUserAssistant mCreateWorkspaceDialogUserAssistant;

        /// <summary>
        /// The Set and Unset calls must receive this same instance so that Dispose removes the
        /// exact handlers that were added.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        const int HORIZONTAL_ALIGNMENT = 180;
    }
}
