/*
 * Draws one row of the filter list: an optional branch icon or user avatar, the name with the
 * current filter text highlighted, a hover-only "only"/"all" link, and a checkbox. The row holds
 * no selection state of its own. It renders the model's IsSelected and IsCurrent flags and sends
 * every change to the owning list through IListOperations, which then asks visible rows to Redraw.
 * Because the list recycles rows, a row may be rebound to another model when its DataContext
 * changes. Click and double-tap handlers are detached when the row loses a model and attached
 * again when it gets one.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.Client.BaseCommands.LayoutFilters;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.TextMatches;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal class FilterListItem<TModel> : Border
        where TModel : IListFilterModel<TModel>
    {
        public Button OnlyAllButton => mOnlyAllButton;
        public CheckBox CheckBox => mCheckBox;

        /// <summary>
        /// Builds the child controls and attaches handlers before the first draw, because Redraw
        /// uses every child control.
        /// </summary>
        internal FilterListItem(TModel model, Func<string> fetchFilterText, IListOperations listOperations)
        {
            mModel = model;
            mFetchFilterText = fetchFilterText;
            mListOperations = listOperations;

            BuildComponents(model);
            UpdateModel(model);
        }

        /// <summary>
        /// Clearing the flag lets OnDataContextChanged attach the handlers again when the row is
        /// bound to a model later.
        /// </summary>
        internal void UnsetEvents()
        {
            mAreEventsSet = false;

            EventExceptionsCatcher.UnsetClickEvent(mOnlyAllButton, OnlyAllButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(mCheckBox, CheckBox_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetDoubleTappedEvent(this, Item_DoubleTapped, mEventsTranslator);
        }

        internal void UpdateModel(TModel model)
        {
            mModel = model;
            Redraw();
        }

        /// <summary>
        /// Rebuilds everything derived from the model, so it must be called after any change to the
        /// model's selection, current state, names, or the filter text.
        /// </summary>
        internal void Redraw()
        {
            mCheckBox.IsChecked = mModel.IsSelected;

            UpdateIconControl(mModel);

            mNameTextBlock.Inlines?.Clear();

            // TextMatches.Get splits the name into consecutive pieces, each flagged as matching
            // the filter text or not. Each piece becomes its own Run, so only matching pieces are
            // highlighted.
            foreach (TextMatch match in TextMatches.Get(mModel.DisplayName, mFetchFilterText.Invoke()))
            {
                IBrush brush = match.Matches
                    ? ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightAlternative)
                    : ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogText);
                // The current model's name is semi-bold throughout; other names are bolded only in
                // matching pieces.
                FontWeight fontWeight = mModel.IsCurrent || match.Matches ? FontWeight.SemiBold : FontWeight.Regular;
                mNameTextBlock.Inlines?.Add(new Avalonia.Controls.Documents.Run(match.Text)
                {
                    Foreground = brush,
                    FontWeight = fontWeight
                });
            }

            mTooltipTextBlock.Inlines?.Clear();

            // The tooltip repeats the highlighting on FullName, which may differ from the
            // displayed name.
            foreach (TextMatch match in TextMatches.Get(mModel.FullName, mFetchFilterText.Invoke()))
            {
                IBrush brush = match.Matches
                    ? ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightAlternative)
                    : ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogText);
                FontWeight fontWeight = match.Matches ? FontWeight.SemiBold : FontWeight.Regular;
                mTooltipTextBlock.Inlines?.Add(new Avalonia.Controls.Documents.Run(match.Text)
                {
                    Foreground = brush,
                    FontWeight = fontWeight
                });
            }

            ToolTip.SetTip(mNameTextBlock, mTooltipTextBlock);

            // The link text is refreshed here as well as on hover, so it stays right after another
            // row changes the selection.
            mOnlyAllTextBlock.Text = OnlyAllText(mListOperations.IsOnlySelected(mModel));
        }

        internal void SetFocus()
        {
            // Focus goes to the checkbox; the link button is not focusable, so the checkbox is the
            // row's keyboard target.
            mCheckBox.Focus(NavigationMethod.Directional);
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // A recycled row receives a new model here. Handlers are attached only if they are not
            // already, to avoid double subscriptions.
            if (DataContext is TModel model)
            {
                if (!mAreEventsSet)
                    SetEvents();

                UpdateModel(model);
                return;
            }

            // A DataContext that is not a TModel, such as null when the row is unloaded, detaches
            // the handlers.
            UnsetEvents();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Only Up and Down keys are handled, to move focus to the neighbouring row.
            if (e.Key != Key.Up && e.Key != Key.Down)
                return;

            NavigationDirection direction = e.Key == Key.Up
                ? NavigationDirection.Up
                : NavigationDirection.Down;

            // The key is marked handled only when focus moved, so at either end it keeps routing
            // to parent controls.
            if (mListOperations.MoveFocus(mModel, direction))
                e.Handled = true;
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // With one model or none, "only"/"all" would change nothing, so the link stays hidden.
            if (mListOperations.Count <= 1)
                return;

            mOnlyAllTextBlock.Text = OnlyAllText(mListOperations.IsOnlySelected(mModel));
            mOnlyAllButton.IsVisible = true;
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            mOnlyAllButton.IsVisible = false;
        }

        void ToggleSelected()
        {
            // The checkbox already holds the desired state, so its value chooses between Select
            // and Deselect.
            if (mCheckBox.IsChecked == true)
                mListOperations.Select(mModel);
            else
                mListOperations.Deselect(mModel);
        }

        void Item_DoubleTapped(object sender, RoutedEventArgs e)
        {
            // Flips the checkbox first, so ToggleSelected sees the new state. A null IsChecked
            // stays null and is treated as unchecked.
            mCheckBox.IsChecked = !mCheckBox.IsChecked;
            ToggleSelected();
        }

        void OnlyAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle: if only this model is selected, select all; otherwise keep only
            // this one.
            if (mListOperations.IsOnlySelected(mModel))
            {
                mListOperations.SelectAll();
            }
            else
            {
                mListOperations.SelectOnly(mModel);
            }
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ToggleSelected();
        }

        void BuildComponents(TModel model)
        {
            mIcon = BuildIconControl(model);

            mCheckBox = ControlBuilder.Checkboxes.CreateCheckBox();
            mCheckBox.MinHeight = 28;

            mNameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mNameTextBlock.Margin = ControlBuilder.Margin.DefaultHorizontal;

            mTooltipTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();

            ToolTip.SetTip(mNameTextBlock, mTooltipTextBlock);

            mOnlyAllTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mOnlyAllButton = ControlBuilder.Buttons.CreateLinkLabel(string.Empty);
            mOnlyAllButton.Content = mOnlyAllTextBlock;
            mOnlyAllButton.Margin = ControlBuilder.Margin.DefaultRight;
            mOnlyAllButton.IsVisible = false;
            // Not focusable, so keyboard focus stays on the checkboxes.
            mOnlyAllButton.Focusable = false;

            DockPanel content = new DockPanel();
            content.AddChildren<Control>(null, new[] { mIcon }, mNameTextBlock, new Control[] { mOnlyAllButton, mCheckBox }, null);

            Background = Brushes.Transparent;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Padding = ControlBuilder.Margin.DefaultHorizontal * 2;
            Child = content;

            // Handlers are attached here, so the first DataContext change finds mAreEventsSet
            // already true.
            SetEvents();
        }

        Control BuildIconControl(TModel model)
        {
            // The icon kind is fixed when the row is built. UpdateIconControl only updates an icon
            // of the matching kind, so other model types get no icon.
            if (model is BranchFilterModel)
            {
                const double ICON_SIZE = 16;
                Image icon = ControlBuilder.Images.CreateImage(GetIcon());
                icon.Width = icon.Height = ICON_SIZE;
                return icon;
            }

            if (model is UserFilterModel)
            {
                const double AVATAR_SIZE = 22;
                AvatarImage avatarImage = new AvatarImage();

                avatarImage.Width = avatarImage.Height = AVATAR_SIZE;

                return avatarImage;
            }

            return null;
        }

        void UpdateIconControl(TModel model)
        {
            if (model is BranchFilterModel branchFilterModel)
            {
                if (mIcon is Image branchIcon)
                {
                    // The current branch gets an icon with an overlay in its bottom-right corner.
                    branchIcon.Source = GetIcon(branchFilterModel.IsCurrent);
                    return;
                }
            }

            if (model is UserFilterModel userFilterModel)
            {
                if (mIcon is AvatarImage avatarImage)
                {
                    // The avatar is keyed by the resolved user name and drawn as a group when the
                    // resolved user is one.
                    avatarImage.UserName = userFilterModel.ResolvedUser.Name;
                    avatarImage.IsGroup = userFilterModel.ResolvedUser.User.IsGroup;
                    return;
                }
            }
        }

        /// <summary>
        /// The link offers "all" when this model is the only one selected, and "only" otherwise, in
        /// lowercase.
        /// </summary>
        static string OnlyAllText(bool isOnlySelected)
        {
            if (isOnlySelected)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShowAll).ToLower();

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShowOnly).ToLower();
        }

        static IImage GetIcon(bool isCurrent = false)
        {
            IImage icon = PlasticImages.GetImage(
                PlasticImages.Name.Branch, ThemeBrushes.Name.ActivityBarIcon);

            if (!isCurrent)
                return icon;

            return PlasticImages.GetCurrentBottomRightIcon(icon);
        }

        void SetEvents()
        {
            // Click and double-tap handlers go through EventExceptionsCatcher with this row's own
            // translator. UnsetEvents passes the same translator back to detach them.
            mAreEventsSet = true;

            EventExceptionsCatcher.SetClickEvent(mCheckBox, CheckBox_Click, mEventsTranslator);
            EventExceptionsCatcher.SetClickEvent(mOnlyAllButton, OnlyAllButton_Click, mEventsTranslator);
            EventExceptionsCatcher.SetDoubleTappedEvent(this, Item_DoubleTapped, mEventsTranslator);
        }

        /// <summary>
        /// Implemented by the owning list. Every selection method updates the models and redraws
        /// all visible rows, including this one.
        /// </summary>
        internal interface IListOperations
        {
            int Count { get; }

            void SelectAll();
            void SelectOnly(TModel model);
            void Select(TModel model);
            void Deselect(TModel model);
            bool MoveFocus(TModel model, NavigationDirection direction);
            bool IsOnlySelected(TModel model);
        }

        /// <summary>
        /// Tracks whether the handlers are attached, so subscriptions never stack when a row is
        /// recycled.
        /// </summary>
        bool mAreEventsSet;

        TModel mModel;

        Control mIcon;
        TextBlock mNameTextBlock;
        TextBlock mTooltipTextBlock;
        Button mOnlyAllButton;
        TextBlock mOnlyAllTextBlock;
        CheckBox mCheckBox;

        readonly Func<string> mFetchFilterText;
        readonly IListOperations mListOperations;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
