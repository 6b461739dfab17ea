/*
 * Builds a wizard step where a signed-in user chooses one organization from a list and then goes
 * forward or back. The constructor builds a header, a combo box row and Go back/Continue buttons.
 * It then sorts the given list in place and binds it to the combo box with the first entry
 * selected. Clicks are forwarded to the INotify callback. Continue hands over the user, the
 * selected name and the same list instance. Go back asks the owner to return to sign-in. Dispose
 * detaches both click handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

namespace CloudDrive.Welcome
{
    internal class SelectOrganizationPanel : StackPanel
    {
        internal SelectOrganizationPanel(
            string user,
            List<string> organizations,
            INotify notify)
        {
            mUser = user;
            mOrganizations = organizations;
            mNotify = notify;

            // Must run before FillOrganizationComboBox, because BuildComponents is where
            // mOrganizationsComboBox is created.
            BuildComponents();

            FillOrganizationComboBox(mOrganizations, mOrganizationsComboBox);
        }

        internal void FocusComboBox()
        {
            mOrganizationsComboBox.Focus();
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mContinueButton,
                ContinueButton_Clicked,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mGoBackButton,
                GoBackButton_Click,
                mEventsTranslator);
        }

        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            // The list passed along is the instance sorted in the constructor, so the receiver
            // gets it in sorted order.
            mNotify.ContinueToCreateWorkspace(
                mUser,
                mOrganizationsComboBox.SelectedItem.ToString(),
                mOrganizations);
        }

        private void GoBackButton_Click(object sender, EventArgs e)
        {
            mNotify.GoBackToSignInPanel();
        }

        private static void FillOrganizationComboBox(
            List<string> organizations,
            ComboBox comboBox)
        {
            // Sorts the caller's list in place with the default string comparer, so the caller's
            // own reference is reordered too. For example, ["beta", "Alpha"] becomes ["Alpha",
            // "beta"] under the culture-aware default comparison.
            organizations.Sort();
            comboBox.ItemsSource = organizations;
            // Index 0 after sorting preselects the alphabetically first organization, so Continue
            // has a selection without any user action.
            comboBox.SelectedIndex = 0;
        }

        private void BuildComponents()
        {
            Children.Add(CreateHeaderPanel());
            Children.Add(CreateOrganizationPanel());
            Children.Add(CreateButtonsPanel());
        }

        private Panel CreateHeaderPanel()
        {
            StackPanel result = new StackPanel();

            TextBlock titleLabel = TextBlocks.CreateTitle(
                "Select your cloud organization");

            titleLabel.VerticalAlignment = VerticalAlignment.Top;

            TextBlock infoLabel = TextBlocks.CreateMultilineTextBlock(
                "Select the cloud organization for your Cloud Drive workspaces where you can store all your creations, and collaborate with up to 3 people on the free tier. It'll contain the entire history, including all the changes of its files and directories.");
            infoLabel.Margin = new Thickness(0, 5, 0, 10);
            infoLabel.VerticalAlignment = VerticalAlignment.Top;

            result.Children.Add(titleLabel);
            result.Children.Add(infoLabel);
            return result;
        }

        private Panel CreateOrganizationPanel()
        {
            mOrganizationsComboBox = ComboBoxes.CreateComboBox(false);

            // The label and combo box share one row, with HORIZONTAL_ALIGNMENT (180) as the row's
            // first argument.
            Panel result = EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock("UVCS organization:"),
                mOrganizationsComboBox);
            result.Margin = new Thickness(0, 20);
            return result;
        }

        private Panel CreateButtonsPanel()
        {
            mGoBackButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.GoBackButton));
            EventExceptionsCatcher.SetClickEvent(
                mGoBackButton,
                GoBackButton_Click,
                mEventsTranslator);

            mContinueButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContinueButton));
            EventExceptionsCatcher.SetClickEvent(
                mContinueButton,
                ContinueButton_Clicked,
                mEventsTranslator);

            // The chained assignment gives both buttons a minimum width of 100 before
            // MakeUniformWidths equalizes them.
            mGoBackButton.MinWidth = mContinueButton.MinWidth = 100;

            UniformControlWidth.MakeUniformWidths(mGoBackButton, mContinueButton);

            Panel result = EntriesPacker.CreateRightAlignedButtonsPanel();
            result.Margin = new Thickness(0, 5);

            // The helper decides the final left-to-right order of the two buttons, not the
            // argument order.
            PlasticDialog.AddButtonsToPanelInSpecificOrder(result, mGoBackButton, mContinueButton);
            return result;
        }

        /// <summary>
        /// Implemented by the wizard owner to switch steps. This panel only reports which button
        /// was clicked and with what data.
        /// </summary>
        internal interface INotify
        {
            void GoBackToSignInPanel();

            void ContinueToCreateWorkspace(
                string user,
                string selectedOrganization,
                List<string> organizations);
        }

        ComboBox mOrganizationsComboBox;
        Button mGoBackButton;
        Button mContinueButton;

        readonly string mUser;
        readonly List<string> mOrganizations;
        readonly INotify mNotify;

        const int HORIZONTAL_ALIGNMENT = 180;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
