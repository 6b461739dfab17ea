/*
 * Builds and runs a form for creating a cloud organization, with rows for a Unity Cloud
 * organization, an organization name and a datacenter, plus Back and Create buttons. The
 * constructor builds the controls, then starts FillCreateUGOSubscriptionPanel with this panel as
 * its notify target, and its Success callback fills both combo boxes and proposes a name. Each
 * edit of the name box clears its label and calls mRunner, which invokes the availability check,
 * and results for a name no longer in the box are dropped. Create packs the current selections and
 * text into CreateUGOSubscription.Data, and success hands the user and organization to the owner's
 * INotify. mUnityJWTToken and mLastProposedOrganizationName are state shared across these
 * callbacks.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using PlasticGui;
using PlasticGui.Configuration.CloudEdition.Welcome;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;
using Codice.Client.Common.Threading;
using CloudDrive.Welcome.Operations;
using PlasticAvalonia.Ui;

namespace CloudDrive.Welcome
{
    /// <summary>
    /// Implements the notify interface of every operation it starts, so each result, from the
    /// initial fill, the retries, the name check or the creation, comes back to handlers on this
    /// same instance.
    /// </summary>
    internal class CreateUGOSubscriptionPanel : DockPanel,
        FillCreateUGOSubscriptionPanel.INotify,
        GetUnityOrganizations.INotify,
        GetDatacenters.INotify,
        IsValidOrganization.INotify,
        CreateUGOSubscription.INotify
    {
        /// <summary>
        /// Callbacks to the owner: GoBackToSignInPanel is called only from the Back button, and
        /// ContinueToCreateWorkspace only after a successful creation.
        /// </summary>
        internal interface INotify
        {
            void GoBackToSignInPanel();
            void ContinueToCreateWorkspace(string user, string organization);
        }

        internal CreateUGOSubscriptionPanel(
            string user,
            string accessToken,
            string authAccessToken,
            IPlasticWebRestApi plasticWebRestApi,
            IUnityServicesRestApi unityServicesRestApi,
            INotify notify)
        {
            mPlasticWebRestApi = plasticWebRestApi;
            mUnityServicesRestApi = unityServicesRestApi;
            mUser = user;
            mAccessToken = accessToken;
            mAuthAccessToken = authAccessToken;
            mNotify = notify;

            // Must come before the Run call below, because it creates mProgressControls and every
            // control that the Success and Error handlers write to.
            BuildComponents();

            // Passes this panel as the notify target, so the result arrives in
            // FillCreateUGOSubscriptionPanel.INotify.Success or Error below.
            FillCreateUGOSubscriptionPanel.Run(
                mUser,
                mAccessToken,
                mAuthAccessToken,
                mPlasticWebRestApi,
                mUnityServicesRestApi,
                mProgressControls,
                this);

            // Assigned last; OrganizationName_Changed checks mRunner for null, so a text change
            // raised before this line only clears the label and starts no check. Each later change
            // calls mRunner.Run, and the runner invokes DelayedOrganizationName_Changed.
            mRunner = new DelayedActionRunner(250, 150, DelayedOrganizationName_Changed);
        }

        /// <summary>
        /// Unsubscribes each handler that the Create*Panel methods subscribed, passing the same
        /// mEventsTranslator used when subscribing.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetSelectionChangedEvent(
                mUnityOrganizationComboBox, UnityOrganizationComboBox_Changed, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mGetUnityOrganizationsRetryButton,
                GetUnityOrganizationsRetryButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetObservableTextProperty(
                mOrganizationNameTextBox, OrganizationName_Changed, mEventsTranslator);
            EventExceptionsCatcher.UnsetSelectionChangedEvent(mDatacenterComboBox,
                DatacenterComboBox_Changed, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mGetDatacentersRetryButton, GetDatacentersRetryButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mCreateButton, CreateButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mGoBackButton, GoBackButton_Click, mEventsTranslator);
        }

        /// <summary>
        /// Stores the token that CreateButton_Click later sends. The name and
        /// mLastProposedOrganizationName are set together, so IsOrganizationNameEditedByUser treats
        /// this name as a proposal and a later organization pick can still replace it.
        /// </summary>
        void FillCreateUGOSubscriptionPanel.INotify.Success(
            string unityJWTToken,
            List<UnityOrganizationsResponse.Organization> unityOrganizations,
            string proposedOrganizationName,
            List<AvailableRegion> datacenters,
            int defaultDatacenter)
        {
            mUnityJWTToken = unityJWTToken;

            UpdateUnityOrganizations(mUnityOrganizationComboBox, unityOrganizations);

            mLastProposedOrganizationName = proposedOrganizationName;
            mOrganizationNameTextBox.Text = proposedOrganizationName;

            UpdateDatacenters(
                mDatacenterComboBox,
                mDatacenterExplanation,
                datacenters,
                defaultDatacenter);

            mOrganizationNameTextBox.Focus();
        }

        /// <summary>
        /// One failure of the combined load is shown in the shared validation area, and both retry
        /// buttons appear because both lists came from this single operation.
        /// </summary>
        void FillCreateUGOSubscriptionPanel.INotify.Error(string message)
        {
            mProgressControls.ShowError(message);
            mGetUnityOrganizationsRetryButton.IsVisible = true;
            mGetDatacentersRetryButton.IsVisible = true;
        }

        /// <summary>
        /// The retry returns a token along with the list; storing it makes Create use the token
        /// from the latest successful load.
        /// </summary>
        void GetUnityOrganizations.INotify.Success(
            string unityJWTToken,
            List<UnityOrganizationsResponse.Organization> unityOrganizations)
        {
            mUnityJWTToken = unityJWTToken;

            UpdateUnityOrganizations(mUnityOrganizationComboBox, unityOrganizations);
        }

        /// <summary>
        /// Retry errors go to the row's own label instead of the validation area, and the retry
        /// button is shown again so the user can repeat.
        /// </summary>
        void GetUnityOrganizations.INotify.Error(string message)
        {
            mUnityOrganizationNotificationLabel.Text = message;
            mGetUnityOrganizationsRetryButton.IsVisible = true;
        }

        void GetDatacenters.INotify.Success(
            List<AvailableRegion> datacenters, int defaultDatacenter)
        {
            UpdateDatacenters(
                mDatacenterComboBox,
                mDatacenterExplanation,
                datacenters,
                defaultDatacenter);
        }

        /// <summary>
        /// Same pattern as the organizations retry: row label for the message, retry button shown
        /// again.
        /// </summary>
        void GetDatacenters.INotify.Error(string message)
        {
            mDatacenterNotificationLabel.Text = message;
            mGetDatacentersRetryButton.IsVisible = true;
        }

        /// <summary>
        /// The result carries the name that was checked. If the user has typed since then, the box
        /// differs and the stale result is ignored. Example: a check for "acme" starts, the user
        /// types "acmes", and the answer for "acme" is dropped.
        /// </summary>
        void IsValidOrganization.INotify.OrganizationAvailable(string organizationName)
        {
            if (organizationName != mOrganizationNameTextBox.Text)
            {
                return;
            }

            mOrganizationNotificationLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CloudOrganizationAvailable);
            // The label's default brush is the error brush, so this is the one path that switches
            // it to information. Every other message for this label sets the error brush back
            // explicitly.
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationInformation);
        }

        void IsValidOrganization.INotify.OrganizationUnavailable(string organizationName)
        {
            if (organizationName != mOrganizationNameTextBox.Text)
            {
                return;
            }

            mOrganizationNotificationLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CloudOrganizationNotAvailable);
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
        }

        /// <summary>
        /// Receives no name, so there is no staleness check and the message is always shown.
        /// </summary>
        void IsValidOrganization.INotify.ValidationFailed(string validationResult)
        {
            mOrganizationNotificationLabel.Text = validationResult;
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
        }

        void IsValidOrganization.INotify.Error(string organizationName, string message)
        {
            if (organizationName != mOrganizationNameTextBox.Text)
            {
                return;
            }

            mOrganizationNotificationLabel.Text = message;
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
        }

        /// <summary>
        /// Passes the organization reported by the operation, not the current text box value.
        /// </summary>
        void CreateUGOSubscription.INotify.Success(string organization)
        {
            mNotify.ContinueToCreateWorkspace(mUser, organization);
        }

        /// <summary>
        /// Each non-null error goes to its row's label, and rows with null keep the empty text
        /// CleanNotificationLabels gave them. Only the organization label is recoloured, because an
        /// availability result may have left it in the information brush.
        /// </summary>
        void CreateUGOSubscription.INotify.ValidationFailed(
            CreateUGOSubscription.ValidationResult validationResult)
        {
            if (validationResult.UnityOrganizationError != null)
            {
                mUnityOrganizationNotificationLabel.Text = validationResult.UnityOrganizationError;
            }

            if (validationResult.OrganizationError != null)
            {
                mOrganizationNotificationLabel.Text = validationResult.OrganizationError;
                mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.NotificationError);
            }

            if (validationResult.DatacenterError != null)
            {
                mDatacenterNotificationLabel.Text = validationResult.DatacenterError;
            }
        }

        /// <summary>
        /// Reported by the creation itself, so it carries no name to compare and is always shown.
        /// </summary>
        void CreateUGOSubscription.INotify.OrganizationUnavailable()
        {
            mOrganizationNotificationLabel.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.CloudOrganizationNotAvailable);
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
        }

        void CreateUGOSubscription.INotify.Error(string message)
        {
            mProgressControls.ShowError(message);
        }

        void CreateButton_Click(object sender, EventArgs e)
        {
            // Clears all three row labels and the validation area, so only messages from this
            // attempt remain.
            CleanNotificationLabels();

            // The ?. casts yield null when a combo box has no selection, for example after a
            // failed load, so null values go into Data instead of an exception being thrown here.
            CreateUGOSubscription.Run(
                mPlasticWebRestApi,
                mUnityServicesRestApi,
                new CreateUGOSubscription.Data(
                    mUser,
                    mAccessToken,
                    mUnityJWTToken,
                    ((UnityOrganizationsResponse.Organization)mUnityOrganizationComboBox.SelectedItem)?.GenesisId,
                    mOrganizationNameTextBox.Text,
                    ((AvailableRegion)mDatacenterComboBox.SelectedItem)?.Name),
                mProgressControls,
                this);
        }

        void GoBackButton_Click(object sender, EventArgs e)
        {
            mNotify.GoBackToSignInPanel();
        }

        /// <summary>
        /// Clears the row message, then proposes the selected organization's name only if the user
        /// hasn't typed their own. Example: the proposal is "Studio A" and the box still shows it,
        /// so picking "Studio B" replaces it with "Studio B". If the box shows "mine", it is kept.
        /// </summary>
        void UnityOrganizationComboBox_Changed(object sender, EventArgs e)
        {
            mUnityOrganizationNotificationLabel.Text = string.Empty;

            if (IsOrganizationNameEditedByUser(mOrganizationNameTextBox, mLastProposedOrganizationName))
            {
                return;
            }

            string proposedOrganization = ((UnityOrganizationsResponse.Organization)
                mUnityOrganizationComboBox.SelectedItem)?.Name;

            mLastProposedOrganizationName = proposedOrganization;
            // Setting the text raises OrganizationName_Changed, so the proposed name is also
            // checked for availability.
            mOrganizationNameTextBox.Text = proposedOrganization;
        }

        /// <summary>
        /// Both fields can be null here. The handler is subscribed before
        /// mOrganizationNotificationLabel is created in CreateOrganizationNamePanel, and mRunner is
        /// assigned only at the end of the constructor.
        /// </summary>
        void OrganizationName_Changed(string text)
        {
            if (mOrganizationNotificationLabel != null)
                mOrganizationNotificationLabel.Text = string.Empty;

            if (mRunner != null)
                mRunner.Run();
        }

        void DatacenterComboBox_Changed(object sender, EventArgs e)
        {
            mDatacenterNotificationLabel.Text = string.Empty;
        }

        /// <summary>
        /// Reads the box when the runner fires, not when the text changed, so the name checked is
        /// the latest one. The handlers above then compare the result with the box again.
        /// </summary>
        void DelayedOrganizationName_Changed()
        {
            IsValidOrganization.Run(
                mOrganizationNameTextBox.Text,
                mUser,
                mAccessToken,
                mPlasticWebRestApi,
                this);
        }

        /// <summary>
        /// Hides its own button and clears the message; the Error handler shows them again on
        /// failure. Unity services are called with mAuthAccessToken, not mAccessToken.
        /// </summary>
        void GetUnityOrganizationsRetryButton_Click(object sender, EventArgs e)
        {
            mUnityOrganizationNotificationLabel.Text = string.Empty;
            mGetUnityOrganizationsRetryButton.IsVisible = false;

            GetUnityOrganizations.Run(
                mUnityServicesRestApi,
                mAuthAccessToken,
                mProgressControls,
                this);
        }

        /// <summary>
        /// The datacenter list comes from the Plastic web API using mUser and mAccessToken.
        /// </summary>
        void GetDatacentersRetryButton_Click(object sender, EventArgs e)
        {
            mDatacenterNotificationLabel.Text = string.Empty;
            mGetDatacentersRetryButton.IsVisible = false;

            GetDatacenters.Run(mPlasticWebRestApi, mUser, mAccessToken, mProgressControls, this);
        }

        void CleanNotificationLabels()
        {
            mUnityOrganizationNotificationLabel.Text = string.Empty;
            mOrganizationNotificationLabel.Text = string.Empty;
            mDatacenterNotificationLabel.Text = string.Empty;

            // An empty message clears whatever error the shared validation area was showing.
            mProgressControls.ShowError(string.Empty);
        }

        static void UpdateUnityOrganizations(
            ComboBox unityOrganizationComboBox,
            List<UnityOrganizationsResponse.Organization> unityOrganizations)
        {
            // Selects the first organization; SelectedIndex 0 is what drives the first name
            // proposal through UnityOrganizationComboBox_Changed.
            unityOrganizationComboBox.ItemsSource = unityOrganizations;
            unityOrganizationComboBox.SelectedIndex = 0;
        }

        static void UpdateDatacenters(
            ComboBox datacenterComboBox,
            TextBlock datacenterExplanation,
            List<AvailableRegion> datacenters,
            int defaultDatacenter)
        {
            datacenterComboBox.ItemsSource = datacenters;
            // Math.Max turns a negative default into the first entry, so -1 selects index 0 and 2
            // selects index 2. The explanation text stays hidden until a list has loaded.
            datacenterComboBox.SelectedIndex = Math.Max(0, defaultDatacenter);
            datacenterExplanation.IsVisible = true;
        }

        /// <summary>
        /// The name counts as edited only if it is non-empty and differs from the last proposal.
        /// Empty gives false, the proposal itself gives false, and "mine" against "Studio A" gives
        /// true. While the last proposal is null, any non-empty text gives true.
        /// </summary>
        static bool IsOrganizationNameEditedByUser(
            TextBox organizationNameTextBox,
            string lastProposedOrganizationName)
        {
            return !string.IsNullOrEmpty(organizationNameTextBox.Text) &&
                   organizationNameTextBox.Text != lastProposedOrganizationName;
        }

        void BuildComponents()
        {
            // Created here because both the bottom panel and mProgressControls need it.
            ValidationArea validationArea = new ValidationArea();

            this.AddChildren(
                CreateHeaderPanel(),
                null,
                CreateContentPanel(),
                null,
                CreateValidationAndButtonsPanel(validationArea));

            // Built after the three Create*Panel calls above, since it takes the input controls
            // and both buttons they create, along with the validation area's progress and label.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mUnityOrganizationComboBox,
                mGetUnityOrganizationsRetryButton,
                mDatacenterComboBox,
                mGetDatacentersRetryButton,
                mOrganizationNameTextBox,
                mGoBackButton,
                mCreateButton);
        }

        Panel CreateHeaderPanel()
        {
            StackPanel header = new StackPanel();

            TextBlock title = AppUiFramework.ControlBuilder.TextBlocks.CreateTitle(
                "Create your cloud organization");
            title.VerticalAlignment = VerticalAlignment.Center;

            TextBlock message = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                "Create the cloud organization for your Cloud Drive workspaces where you can store all your creations, and collaborate with up to 3 people on the free tier. It'll contain the entire history, including all the changes of its files and directories.");
            message.Margin = new Avalonia.Thickness(0, 5, 0, 10);
            message.VerticalAlignment = VerticalAlignment.Center;

            header.Children.Add(title);
            header.Children.Add(message);

            return header;
        }

        Panel CreateContentPanel()
        {
            StackPanel content = new StackPanel();

            // Stacks the rows in order: Unity Cloud organization, organization name, datacenter.
            PanelPacker.AddComponents(
                content,
                CreateUnityOrganizationPanel(),
                CreateOrganizationNamePanel(),
                CreateDatacenterPanel());

            return content;
        }

        Panel CreateUnityOrganizationPanel()
        {
            mUnityOrganizationComboBox = AppUiFramework.ControlBuilder.ComboBoxes.CreateComboBox(false);
            EventExceptionsCatcher.SetSelectionChangedEvent(
                mUnityOrganizationComboBox, UnityOrganizationComboBox_Changed, mEventsTranslator);

            // Renders each item by its Name. CreateUnityOrganizationComboBoxItem returns null for
            // a null item.
            mUnityOrganizationComboBox.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<UnityOrganizationsResponse.Organization>(
                (unityOrganization, _) =>
                {
                    return CreateUnityOrganizationComboBoxItem(unityOrganization);
                });

            // Starts empty with the error brush. MinHeight keeps the row's height even when it is
            // empty, and the left margin is the HORIZONTAL_ALIGNMENT offset given to
            // CreateEntriesHPanel plus 5.
            mUnityOrganizationNotificationLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mUnityOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
            mUnityOrganizationNotificationLabel.MinHeight = NOTIFICATION_LABEL_HEIGHT;
            mUnityOrganizationNotificationLabel.Margin = new Avalonia.Thickness(HORIZONTAL_ALIGNMENT + 5, 0, 0, 0);

            mGetUnityOrganizationsRetryButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetListRetry));
            // Hidden until a load fails, either from the initial fill or from a retry.
            mGetUnityOrganizationsRetryButton.IsVisible = false;
            EventExceptionsCatcher.SetClickEvent(
                mGetUnityOrganizationsRetryButton, GetUnityOrganizationsRetryButton_Click, mEventsTranslator);

            Panel panel = EntriesPacker.CreateVPanel(new Control[]
            {
                EntriesPacker.CreateEntriesHPanel(
                    HORIZONTAL_ALIGNMENT,
                    AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock("Unity Cloud organization:"),
                    mUnityOrganizationComboBox,
                    mGetUnityOrganizationsRetryButton),
                mUnityOrganizationNotificationLabel
            });

            panel.Margin = new Avalonia.Thickness(0, 20, 0, 0);
            return panel;
        }

        Panel CreateOrganizationNamePanel()
        {
            mOrganizationNameTextBox = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBox();
            // Subscribed before mOrganizationNotificationLabel exists, which is why
            // OrganizationName_Changed checks that field for null.
            EventExceptionsCatcher.SetObservableTextProperty(
                mOrganizationNameTextBox, OrganizationName_Changed, mEventsTranslator);

            mOrganizationNotificationLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mOrganizationNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
            mOrganizationNotificationLabel.MinHeight = NOTIFICATION_LABEL_HEIGHT;
            mOrganizationNotificationLabel.Margin = new Avalonia.Thickness(HORIZONTAL_ALIGNMENT + 5, 0, 0, 0);

            return EntriesPacker.CreateVPanel(new Control[]
            {
                EntriesPacker.CreateEntriesHPanel(
                    HORIZONTAL_ALIGNMENT,
                    AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock("UVCS organization:"),
                    mOrganizationNameTextBox),
                mOrganizationNotificationLabel
            });
        }

        Panel CreateDatacenterPanel()
        {
            mDatacenterComboBox = AppUiFramework.ControlBuilder.ComboBoxes.CreateComboBox(false);
            EventExceptionsCatcher.SetSelectionChangedEvent(
                mDatacenterComboBox, DatacenterComboBox_Changed, mEventsTranslator);

            // Shows each region's Description, while CreateButton_Click sends the region's Name.
            mDatacenterComboBox.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<AvailableRegion>(
                (datacenter, _) =>
                {
                    return CreateDatacenterComboBoxItem(datacenter);
                });

            mDatacenterExplanation = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateOrganizationDatacenterExplanation));
            // Kept hidden until UpdateDatacenters has filled the list.
            mDatacenterExplanation.IsVisible = false;
            mDatacenterExplanation.Margin = new Avalonia.Thickness(HORIZONTAL_ALIGNMENT + 5, 0, 0, 0);

            mDatacenterNotificationLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mDatacenterNotificationLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.NotificationError);
            mDatacenterNotificationLabel.MinHeight = NOTIFICATION_LABEL_HEIGHT;
            mDatacenterNotificationLabel.Margin = new Avalonia.Thickness(HORIZONTAL_ALIGNMENT + 5, 0, 0, 0);

            mGetDatacentersRetryButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetListRetry));

            mGetDatacentersRetryButton.IsVisible = false;
            EventExceptionsCatcher.SetClickEvent(
                mGetDatacentersRetryButton, GetDatacentersRetryButton_Click, mEventsTranslator);

            return EntriesPacker.CreateVPanel(new Control[]
            {
                EntriesPacker.CreateEntriesHPanel(
                    HORIZONTAL_ALIGNMENT,
                    AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock("UVCS datacenter:"),
                    mDatacenterComboBox,
                    mGetDatacentersRetryButton),
                mDatacenterExplanation,
                mDatacenterNotificationLabel
            });
        }

        Panel CreateValidationAndButtonsPanel(ValidationArea validationArea)
        {
            mGoBackButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GoBackButton));
            EventExceptionsCatcher.SetClickEvent(
                mGoBackButton, GoBackButton_Click, mEventsTranslator);

            mCreateButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // Marked IsDefault, so activating the default button runs CreateButton_Click.
            mCreateButton.IsDefault = true;
            EventExceptionsCatcher.SetClickEvent(
                mCreateButton, CreateButton_Click, mEventsTranslator);

            // Both buttons get a minimum width of 100, and MakeUniformWidths is applied to the
            // pair.
            mGoBackButton.MinWidth = mCreateButton.MinWidth = 100;
            UniformControlWidth.MakeUniformWidths(mGoBackButton, mCreateButton);

            validationArea.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            Panel rightAlignedButtonsPanel = EntriesPacker.CreateRightAlignedButtonsPanel();
            // Back and Create are added through PlasticDialog's ordering helper instead of being
            // added directly.
            PlasticDialog.AddButtonsToPanelInSpecificOrder(
                rightAlignedButtonsPanel,
                mGoBackButton,
                mCreateButton);

            DockPanel buttonsPanel = new DockPanel();
            // The validation area and the right-aligned buttons share one bottom row.
            buttonsPanel.AddChildren(null, validationArea, null, rightAlignedButtonsPanel, null);
            return buttonsPanel;
        }

        static Control CreateUnityOrganizationComboBoxItem(UnityOrganizationsResponse.Organization unityOrganization)
        {
            // The template can be called with null, and a null control is returned for it.
            if (unityOrganization == null)
                return null;

            return CreateComboBoxTextItem(unityOrganization.Name);
        }

        static Control CreateDatacenterComboBoxItem(AvailableRegion datacenter)
        {
            if (datacenter == null)
                return null;

            return CreateComboBoxTextItem(datacenter.Description);
        }

        static Control CreateComboBoxTextItem(string text)
        {
            TextBlock item = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(text);
            item.VerticalAlignment = VerticalAlignment.Center;
            return item;
        }

        /// <summary>
        /// Left offset shared by every row's entries panel and, plus 5, by every label beneath an
        /// input.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 220;
        /// <summary>
        /// Minimum height of each row's notification label while it is empty.
        /// </summary>
        const int NOTIFICATION_LABEL_HEIGHT = 15;

        ComboBox mUnityOrganizationComboBox;
        TextBlock mUnityOrganizationNotificationLabel;
        Button mGetUnityOrganizationsRetryButton;
        TextBox mOrganizationNameTextBox;
        TextBlock mOrganizationNotificationLabel;
        ComboBox mDatacenterComboBox;
        TextBlock mDatacenterExplanation;
        TextBlock mDatacenterNotificationLabel;
        Button mGetDatacentersRetryButton;
        Button mGoBackButton;
        Button mCreateButton;

        readonly IPlasticWebRestApi mPlasticWebRestApi;
        readonly IUnityServicesRestApi mUnityServicesRestApi;

        readonly string mUser;
        readonly string mAccessToken;
        readonly string mAuthAccessToken;
        /// <summary>
        /// Null until FillCreateUGOSubscriptionPanel or a retry of GetUnityOrganizations succeeds,
        /// and the latest value is what Create sends.
        /// </summary>
        string mUnityJWTToken;

        readonly INotify mNotify;
        /// <summary>
        /// Assigned in BuildComponents and passed to every operation this panel starts.
        /// </summary>
        IProgressControls mProgressControls;

        /// <summary>
        /// The last name the panel put in the box, either from the fill or from an organization
        /// pick. It is compared with the box to tell proposals from user edits.
        /// </summary>
        string mLastProposedOrganizationName;

        /// <summary>
        /// The same instance is passed to every Set call and its matching Unset call in Dispose.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        readonly DelayedActionRunner mRunner;
    }
}
