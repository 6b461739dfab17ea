/*
 * Lets the user build a list of collaborators for a cloud server. The Add button opens a user
 * selection dialog, and each chosen user who is not already listed becomes a row (avatar, name,
 * delete button) appended to a vertical stack. A fixed-height scroll viewer shows either that
 * stack or a placeholder text: it switches to the stack on an add and back to the text when the
 * last row is removed. Each row reports its delete click through a callback to this panel, which
 * removes and disposes the row. GetCollaborators reads the rows in display order, and Dispose
 * detaches the handlers registered while building the controls.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace CloudDrive.Welcome
{
    internal class CollaboratorsPanel : Border
    {
        /// <summary>
        /// The server and parent window are kept for the Add handler, which passes them to the
        /// selection dialog and to the user name lookup.
        /// </summary>
        internal CollaboratorsPanel(
            string cloudServer,
            Window parentWindow)
        {
            mCloudServer = cloudServer;
            mParentWindow = parentWindow;

            BuildComponents();
        }

        internal void Dispose()
        {
            // Dispose events handling
            EventExceptionsCatcher.UnsetTemplateAppliedEvent(
                mScrollViewer,
                ScrollViewer_TemplateApplied,
                mEventsTranslator);

            // This field is only set once the scroll viewer's template has applied and exposed its
            // scrollbar part, so it can still be null here.
            if (mVerticalScrollBar != null)
            {
                EventExceptionsCatcher.UnsetTemplateAppliedEvent(
                    mVerticalScrollBar,
                    VerticalScrollBar_TemplateApplied,
                    mEventsTranslator);
            }

            EventExceptionsCatcher.UnsetClickEvent(
                mAddCollaboratorButton,
                AddCollaboratorButton_Click,
                mEventsTranslator);

            // Dispose collaborators panels
            foreach (CollaboratorPanel collaboratorPanel in mCollaboratorsListPanel.Children)
            {
                // Each row detaches its own delete-button handler. The rows stay in the stack,
                // since the panel itself is being discarded.
                collaboratorPanel.Dispose();
            }
        }

        internal List<SEID> GetCollaborators()
        {
            // The capacity is preset to the row count, and the order follows the stack, which is
            // insertion order minus removals. With no rows the list is empty.
            List<SEID> result = new List<SEID>(mCollaboratorsListPanel.Children.Count);

            foreach (CollaboratorPanel collaboratorPanel in mCollaboratorsListPanel.Children)
            {
                result.Add(collaboratorPanel.GetCollaborator());
            }

            return result;
        }

        void ScrollViewer_TemplateApplied(object sender, TemplateAppliedEventArgs e)
        {
            // The scrollbar only exists after the viewer's template is applied, so its own
            // template handler can be hooked here and not at construction. If the template has no
            // part with this name, the thumb adjustment is skipped.
            mVerticalScrollBar = e.NameScope.Find<ScrollBar>("PART_VerticalScrollBar");

            if (mVerticalScrollBar == null)
            {
                return;
            }

            EventExceptionsCatcher.SetTemplateAppliedEvent(
                mVerticalScrollBar,
                VerticalScrollBar_TemplateApplied,
                mEventsTranslator);
        }

        void VerticalScrollBar_TemplateApplied(object sender, TemplateAppliedEventArgs e)
        {
            Thumb thumb = e.NameScope.Find<Thumb>("PART_Thumb");

            if (thumb == null)
            {
                return;
            }

            // The thumb is sized in proportion to viewport over content. This floor keeps it at
            // least 18 units tall when many rows overflow the 56-unit viewer.
            thumb.MinHeight = 18d;
        }

        void AddCollaboratorButton_Click(object sender, RoutedEventArgs e)
        {
            UserGroupData newCollaborator =
                PlasticAvalonia.WorkspaceWindow.Security.SelectUserGroupDialog.SelectUser(
                    mCloudServer, mParentWindow);

            // When the dialog comes back without a positive result, nothing is added.
            if (!newCollaborator.Result)
            {
                return;
            }

            // Users are matched by SEID, so picking someone already listed leaves the list
            // unchanged instead of adding a second row.
            if (ContainsCollaborator(mCollaboratorsListPanel, newCollaborator.User))
            {
                return;
            }

            AddCollaborator(
                mCloudServer,
                newCollaborator.User,
                OnDeleteButtonClicked,
                mCollaboratorsListPanel,
                mScrollViewer);
        }

        void OnDeleteButtonClicked(CollaboratorPanel collaboratorPanel)
        {
            RemoveCollaborator(
                collaboratorPanel,
                mCollaboratorsListPanel,
                mEmptyCollaboratorsText,
                mScrollViewer);
        }

        static void AddCollaborator(
            string cloudServer,
            SEID collaborator,
            System.Action<CollaboratorPanel> onDeleteButtonClicked,
            Panel collaboratorsListPanel,
            ScrollViewer scrollViewer)
        {
            // The display name is resolved from the server once, when the row is added. The row
            // keeps both the SEID and that name.
            CollaboratorPanel newCollaboratorPanel = new CollaboratorPanel(
                collaborator,
                PlasticGui.Plastic.API.GetUserName(cloudServer, collaborator),
                onDeleteButtonClicked);

            collaboratorsListPanel.Children.Add(newCollaboratorPanel);
            // On the first add this swaps the placeholder out for the stack; on later adds the
            // stack is already the content, so the call does nothing. Scrolling to the end then
            // reveals the new row at the bottom.
            ReplaceContent(scrollViewer, collaboratorsListPanel);

            scrollViewer.ScrollToEnd();
        }

        static void RemoveCollaborator(
            CollaboratorPanel collaboratorPanel,
            Panel collaboratorsListPanel,
            TextBlock emptyCollaboratorsText,
            ScrollViewer scrollViewer)
        {
            collaboratorsListPanel.Children.Remove(collaboratorPanel);
            // Disposing after removal detaches the row's delete handler, so the discarded row
            // keeps no subscription.
            collaboratorPanel.Dispose();

            // While any row remains, the stack stays as content. Only at zero rows does the
            // placeholder return.
            if (collaboratorsListPanel.Children.Count > 0)
            {
                return;
            }

            ReplaceContent(scrollViewer, emptyCollaboratorsText);
        }

        static void ReplaceContent(ScrollViewer scrollViewer, Control content)
        {
            // Assigning the same control again is skipped. Add calls this every time, and the
            // content normally already matches.
            if (scrollViewer.Content == content)
            {
                return;
            }

            scrollViewer.Content = content;
        }

        static bool ContainsCollaborator(Panel collaboratorsListPanel, SEID collaborator)
        {
            if (collaboratorsListPanel == null)
            {
                return false;
            }

            foreach (CollaboratorPanel collaboratorPanel in collaboratorsListPanel.Children)
            {
                // Comparison uses SEID.Equals, the same test the Add handler relies on to reject
                // duplicates.
                if (collaboratorPanel.GetCollaborator().Equals(collaborator))
                {
                    return true;
                }
            }

            return false;
        }

        void BuildComponents()
        {
            // Set CollaboratorsPanel properties
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);
            Padding = new Thickness(7);

            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundLight);
            BorderThickness = new Thickness(1);

            // Create panel children
            mEmptyCollaboratorsText = TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloudDriveNoCollaborators));

            mEmptyCollaboratorsText.HorizontalAlignment = HorizontalAlignment.Center;
            mEmptyCollaboratorsText.VerticalAlignment = VerticalAlignment.Center;

            mCollaboratorsListPanel = new StackPanel();
            mCollaboratorsListPanel.Orientation = Orientation.Vertical;

            mScrollViewer = CreateScrollViewer();
            mScrollViewer.Margin = new Thickness(0, 7, 0, 0);
            // Each row has a 24-unit avatar plus 2 units of margin above and below, so it takes at
            // least 28 units. 2 × 28 = 56.
            mScrollViewer.Height = 56; // 2 rows of collaborators
            // The list starts empty, so the placeholder is the initial content.
            mScrollViewer.Content = mEmptyCollaboratorsText;

            // This handler chains into the scrollbar's template handler, which in turn sets the
            // thumb's minimum height.
            EventExceptionsCatcher.SetTemplateAppliedEvent(
                mScrollViewer,
                ScrollViewer_TemplateApplied,
                mEventsTranslator);

            DockPanel content = new DockPanel();

            content.AddChildren(
                CreateHeaderPanel(),
                null,
                mScrollViewer,
                null,
                null);

            Child = content;
        }

        Panel CreateHeaderPanel()
        {
            DockPanel result = new DockPanel();

            TextBlock collaboratorsLabel = TextBlocks.CreateLabelTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CollaboratorsLabel));

            collaboratorsLabel.FontWeight = FontWeight.SemiBold;
            collaboratorsLabel.VerticalAlignment = VerticalAlignment.Center;

            mAddCollaboratorButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddButton));

            mAddCollaboratorButton.VerticalAlignment = VerticalAlignment.Center;
            mAddCollaboratorButton.Padding = new Thickness(6, 0);
            mAddCollaboratorButton.MinHeight = 28;

            EventExceptionsCatcher.SetClickEvent(
                mAddCollaboratorButton,
                AddCollaboratorButton_Click,
                mEventsTranslator);

            result.AddChildren(
                null, collaboratorsLabel, null, mAddCollaboratorButton, null);

            return result;
        }

        static ScrollViewer CreateScrollViewer()
        {
            ScrollViewer result = new ScrollViewer();

            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InputBackground);
            result.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Combined with Auto visibility, the scrollbar appears only when the rows overflow,
            // and once shown it stays visible instead of auto-hiding.
            result.AllowAutoHide = false;

            return result;
        }

        Button mAddCollaboratorButton;
        TextBlock mEmptyCollaboratorsText;
        StackPanel mCollaboratorsListPanel;
        ScrollViewer mScrollViewer;
        ScrollBar mVerticalScrollBar;

        readonly string mCloudServer;
        readonly Window mParentWindow;

        /// <summary>
        /// The same translator instance is passed to every Set and Unset call made for this panel's
        /// handlers.
        /// </summary>
        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// The collaborator panel is a horizontal panel that displays something like "(avatar) (username) (x)",
        /// where "(x)" is a button to remove the user from the collaborators list.
        /// </summary>
        class CollaboratorPanel : Grid
        {
            /// <summary>
            /// The row keeps the SEID as its identity for GetCollaborators and duplicate checks.
            /// The name is used only for display.
            /// </summary>
            internal CollaboratorPanel(
                SEID collaborator,
                string collaboratorName,
                System.Action<CollaboratorPanel> onDeleteButtonClicked)
            {
                mCollaborator = collaborator;
                mOnDeleteButtonClicked = onDeleteButtonClicked;

                BuildComponents(collaboratorName);
            }

            internal void Dispose()
            {
                EventExceptionsCatcher.UnsetClickEvent(
                    mDeleteButton,
                    DeleteButton_Click,
                    mEventsTranslator);
            }

            internal SEID GetCollaborator()
            {
                return mCollaborator;
            }

            void DeleteButton_Click(object sender, RoutedEventArgs e)
            {
                // The row passes itself so the owning panel can remove exactly this instance from
                // the stack and dispose it.
                mOnDeleteButtonClicked.Invoke(this);
            }

            void BuildComponents(string collaboratorName)
            {
                Margin = new Thickness(0, 2);

                // Create panel children
                Control userImage = GetCollaboratorImage(collaboratorName);
                userImage.VerticalAlignment = VerticalAlignment.Center;
                userImage.Margin = new Thickness(5, 0);

                TextBlock userNameLabel = TextBlocks.CreateTextBlock(collaboratorName);
                userNameLabel.VerticalAlignment = VerticalAlignment.Center;

                mDeleteButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.Delete),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));

                mDeleteButton.Margin = new Thickness(5, 0);

                EventExceptionsCatcher.SetClickEvent(
                    mDeleteButton,
                    DeleteButton_Click,
                    mEventsTranslator);

                // The avatar and delete button take only their own width. The star column gives
                // the name all the remaining space, which keeps the delete button at the right
                // edge.
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

                SetColumn(userImage, 0);
                SetColumn(userNameLabel, 1);
                SetColumn(mDeleteButton, 2);

                Children.Add(userImage);
                Children.Add(userNameLabel);
                Children.Add(mDeleteButton);
            }

            static Control GetCollaboratorImage(string collaboratorName)
            {
                // The avatar is driven by the display name passed in, not by the SEID.
                return new AvatarImage()
                {
                    Width = IMAGE_SIZE,
                    Height = IMAGE_SIZE,
                    UserName = collaboratorName
                };
            }

            readonly SEID mCollaborator;
            /// <summary>
            /// This callback is the only link from a row back to its owner, and it is fixed at
            /// construction.
            /// </summary>
            readonly System.Action<CollaboratorPanel> mOnDeleteButtonClicked;
            readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

            Button mDeleteButton;

            /// <summary>
            /// Both avatar dimensions use this value, and it also sets the 28-unit row height that
            /// the viewer's 56-unit height is based on.
            /// </summary>
            const int IMAGE_SIZE = 24;
        }
    }
}
