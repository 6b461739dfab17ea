/*
 * Builds a wizard step where the user picks a folder on disk. The step has a title and
 * explanation, then a row with a text box and a browse button, and a fixed-height error label
 * below the row. The constructor puts the proposed path in the text box. The owner reads the path
 * back through GetPath and calls ValidatePath, which writes any validation error into the label.
 * The browse button opens a folder picker owned by the parent window and copies the chosen folder
 * into the text box. Dispose detaches the click handler registered while building, so the owner
 * should call it when the panel is discarded.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace CloudDrive.Welcome
{
    internal class SelectCloudDrivePathPanel : StackPanel
    {
        internal SelectCloudDrivePathPanel(Window parentWindow, string proposedPath)
        {
            mParentWindow = parentWindow;

            BuildComponents(proposedPath);
        }

        /// <summary>
        /// Selects the whole text before focusing, so the user's first keystroke replaces the
        /// proposed path instead of appending to it.
        /// </summary>
        internal void FocusEntry()
        {
            mPathTextBox.SelectAll();
            mPathTextBox.Focus();
        }

        internal void Dispose()
        {
            // Mirrors the registration in CreatePathPanel, passing the same handler and the same
            // translator instance.
            EventExceptionsCatcher.UnsetClickEvent(
                mBrowseButton,
                BrowseButton_Clicked,
                mEventsTranslator);
        }

        internal bool ValidatePath()
        {
            string error;
            // Validates the trimmed text, so surrounding spaces never cause a failure. On success
            // the label is not touched, so an earlier error text stays as it was.
            if (InputValidator.IsValidWorkspacePath(GetPath(), out error))
                return true;

            mNotificationLabel.Text = error;
            return false;
        }

        internal string GetPath()
        {
            return mPathTextBox.Text.Trim();
        }

        /// <summary>
        /// The body sits entirely inside try because an exception escaping an async void handler
        /// cannot be caught by whoever raised the click. GUIExceptionHandler reports it instead.
        /// </summary>
        async void BrowseButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                OpenFolderDialog dialog = new OpenFolderDialog();
                // The starting folder is derived from the current text box contents, so the picker
                // opens relative to what the user typed.
                dialog.Directory = CreateWorkspaceDialogUserAssistant.GetDefaultPath(mPathTextBox.Text);

                string result = await dialog.ShowAsync(mParentWindow);

                // A null or empty result means the picker was closed without a choice, and the
                // text box keeps its previous value.
                if (string.IsNullOrEmpty(result))
                    return;

                mPathTextBox.Text = result;
                mPathTextBox.SelectAll();
                mPathTextBox.Focus();

            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        private void BuildComponents(string proposedPath)
        {
            // The StackPanel stacks vertically, so the header sits above the path row.
            Children.Add(CreateHeaderPanel());
            Children.Add(CreatePathPanel(proposedPath));
        }

        private Panel CreateHeaderPanel()
        {
            StackPanel result = new StackPanel();

            TextBlock titleLabel = TextBlocks.CreateTitle(
                "Select a place for your files");
            titleLabel.VerticalAlignment = VerticalAlignment.Top;

            TextBlock infoLabel = TextBlocks.CreateMultilineTextBlock(
                "Select the path on your disk where your Cloud Drive workspaces will be placed. It will just contain the files you use to work, allowing you to upload changes and download them automatically.");
            infoLabel.Margin = new Thickness(0, 5, 0, 10);
            infoLabel.VerticalAlignment = VerticalAlignment.Top;

            result.Children.Add(titleLabel);
            result.Children.Add(infoLabel);
            return result;
        }

        private Panel CreatePathPanel(string proposedPath)
        {
            mPathTextBox = TextBoxes.CreateTextBox();
            mPathTextBox.Margin = new Thickness(0, 5, 0, 0);
            mPathTextBox.Text = proposedPath;

            mBrowseButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.Browse));
            // The handler is wrapped through mEventsTranslator, and Dispose unregisters it through
            // the same instance.
            EventExceptionsCatcher.SetClickEvent(
                mBrowseButton,
                BrowseButton_Clicked,
                mEventsTranslator);

            mBrowseButton.Margin = new Thickness(5, 5, 0, 0);
            mBrowseButton.MinWidth = 100;

            mNotificationLabel = TextBoxes.CreateSelectableMultilineLabel();
            mNotificationLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText);
            // A fixed height reserves room for up to a few lines of error text, so showing or
            // clearing a message does not change the panel's height.
            mNotificationLabel.Height = VALIDATION_LABEL_HEIGHT;
            mNotificationLabel.Margin = new Thickness(65, 0, 0, 0);

            // The label, text box and button form one horizontal row, with HORIZONTAL_ALIGNMENT
            // (60) as the row's first argument. The error label goes underneath in the vertical
            // panel.
            Panel result = EntriesPacker.CreateVPanel(
                EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock("Path:"),
                mPathTextBox, mBrowseButton),
                mNotificationLabel);

            result.Margin = new Thickness(0, 20);
            return result;
        }

        TextBox mPathTextBox;
        Button mBrowseButton;

        TextBox mNotificationLabel;

        readonly Window mParentWindow;

        const int HORIZONTAL_ALIGNMENT = 60;
        const int VALIDATION_LABEL_HEIGHT = 48;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
