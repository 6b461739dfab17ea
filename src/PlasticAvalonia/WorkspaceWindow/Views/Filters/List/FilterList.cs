/*
 * Shows a filterable, checkable list of models in a virtualized ItemsControl, or a centered
 * "empty" message when there is nothing to show. Selection lives on each model's IsSelected flag.
 * Row controls call back through IListOperations to change that flag. Each such change tells the
 * filter popup to update its buttons and apply a filter from the selected models, then redraws the
 * visible rows. A separate text filter, applied through IFilterableTable, narrows what is
 * displayed without touching selection. SetData must run before selection and filtering do
 * anything, because those paths return early while the model list is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.BaseCommands.LayoutFilters;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    /// <summary>
    /// The hosting DockPanel holds exactly one child at a time: the scroll viewer with the list, or
    /// the empty-state panel.
    /// </summary>
    internal class FilterList<TModel, TFilter> : DockPanel, IFilterableTable, FilterListItem<TModel>.IListOperations
        where TModel : IListFilterModel<TModel>
        where TFilter : IListFilter<TModel>
    {
        /// <summary>
        /// Unlike SetData, this setter neither sorts nor refreshes the displayed items.
        /// </summary>
        internal List<TModel> Models { get => mModels; set => mModels = value; }

        public ItemsControl ItemsList => mList;
        public IFilterPopup FilterPopup => mFilterPopup;

        internal FilterList(Func<string> fetchFilterText, IFilterPopup filterPopup)
        {
            mFilterPopup = filterPopup;

            BuildComponents(
                fetchFilterText,
                out mEmptyStatePanel,
                out mList,
                out mScrollViewer);

            Refresh();
        }

        internal void SetData(List<TModel> models)
        {
            mModels = models;
            // Sorts the caller's list in place using TModel's own ordering, so rows appear in that
            // order. The text-filter path sorts its subset the same way.
            mModels.Sort();

            Refresh();
        }

        internal void UpdateCurrent(TModel current)
        {
            if (mModels == null)
                return;

            foreach (TModel model in mModels)
            {
                model.UpdateCurrent(current);
            }
        }

        internal void SetFilter(TFilter filter)
        {
            if (mModels == null)
                return;

            foreach (TModel model in mModels)
            {
                // A null filter marks every model as selected; otherwise a model is selected only
                // if the filter contains it.
                model.IsSelected = filter?.Contains(model) ?? true;
            }

            mFilterPopup.UpdateButtonsEnabled(filter);
            // Only rows that currently have containers are redrawn; the ItemsSource is left alone,
            // so the scroll position and realized rows stay put.
            RedrawRealizedItems();
        }

        internal IEnumerable<TModel> GetSelected()
        {
            // Returns a lazy query over the live list, so it reflects later selection changes. It
            // returns an empty list before any data is set.
            return mModels?.Where(model => model.IsSelected) ?? new List<TModel>();
        }

        internal int GetCount()
        {
            return mModels?.Count ?? 0;
        }

        internal void Reset()
        {
            if (mModels != null)
            {
                foreach (TModel model in mModels)
                {
                    model.IsSelected = true;
                }
            }

            // Passing default(TFilter) tells the popup that no restricting filter is active, since
            // every model is now selected.
            mFilterPopup.UpdateButtonsEnabled(default(TFilter));
            mFilterPopup.ApplyFilterFromSelectedModels();
            RedrawRealizedItems();
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            // An empty text filter clears the subset, so Refresh falls back to the full model
            // list.
            if (filter.IsEmpty)
            {
                mFilteredModels = null;
                Refresh();
                return;
            }

            mFilteredModels = new List<TModel>();

            // With no data, the empty subset is kept, so the list shows the empty-state panel.
            if (mModels == null)
            {
                Refresh();
                return;
            }

            foreach (TModel model in mModels)
            {
                // Matching uses the model's FullName, not the DisplayName shown in the row.
                if (filter.MatchFull(model.FullName))
                    mFilteredModels.Add(model);
            }

            mFilteredModels.Sort();

            Refresh();
        }

        /// <summary>
        /// Counts all models, not just the text-filtered subset; rows hide the only/all link when
        /// this is 1 or less.
        /// </summary>
        int FilterListItem<TModel>.IListOperations.Count => mModels?.Count ?? 0;

        void FilterListItem<TModel>.IListOperations.SelectAll()
        {
            if (mModels == null)
                return;

            foreach (TModel model in mModels)
            {
                model.IsSelected = true;
            }

            mFilterPopup.UpdateButtonsEnabled(default(TFilter));
            mFilterPopup.ApplyFilterFromSelectedModels();
            RedrawRealizedItems();
        }

        bool FilterListItem<TModel>.IListOperations.IsOnlySelected(TModel model)
        {
            // Only the other models are checked; the model's own flag is ignored. For example,
            // with A and B where B is unselected, it returns true for A whether A is selected or
            // not. With a single model it is always true, and with no data it is false.
            return mModels?.Where(x => !object.Equals(x, model)).All(x => !x.IsSelected) ?? false;
        }

        bool FilterListItem<TModel>.IListOperations.MoveFocus(TModel model, NavigationDirection direction)
        {
            // The position comes from the currently displayed sequence (filtered or full). For
            // example, a model at index 3 with Down asks for container 4. An unknown model gives
            // -1, so Down targets index 0.
            int index = mList.ItemsSource?.OfType<TModel>().ToList().IndexOf(model) ?? -1;
            switch (direction)
            {
                case NavigationDirection.Up:
                    index--;
                    break;
                case NavigationDirection.Down:
                    index++;
                    break;
            }

            Control container = mList.ContainerFromIndex(index);
            FilterListItem<TModel> itemToFocus = container?.FindDescendantOfType<FilterListItem<TModel>>();
            itemToFocus?.SetFocus();
            // Returns false when no row container exists at the target index, for example past
            // either end or for an unrealized item. The caller then leaves the key unhandled.
            return itemToFocus != null;
        }

        void FilterListItem<TModel>.IListOperations.SelectOnly(TModel model)
        {
            if (mModels == null)
                return;

            foreach (TModel other in mModels)
            {
                // Exactly the models equal to the given one stay selected; every other model is
                // deselected.
                other.IsSelected = object.Equals(other, model);
            }

            mFilterPopup.UpdateButtonsEnabled(default(TFilter));
            mFilterPopup.ApplyFilterFromSelectedModels();
            RedrawRealizedItems();
        }

        void FilterListItem<TModel>.IListOperations.Select(TModel model)
        {
            // Changes only this model's flag, unlike SelectOnly and SelectAll, which rewrite every
            // model.
            model.IsSelected = true;
            mFilterPopup.UpdateButtonsEnabled(default(TFilter));
            mFilterPopup.ApplyFilterFromSelectedModels();
            RedrawRealizedItems();
        }

        void FilterListItem<TModel>.IListOperations.Deselect(TModel model)
        {
            model.IsSelected = false;
            mFilterPopup.UpdateButtonsEnabled(default(TFilter));
            mFilterPopup.ApplyFilterFromSelectedModels();
            RedrawRealizedItems();
        }

        void RedrawRealizedItems()
        {
            // With the virtualizing panel, only realized rows have containers. Rows realized later
            // get redrawn through their DataContext change.
            foreach (Control container in mList.GetRealizedContainers())
            {
                FilterListItem<TModel> item = container.FindDescendantOfType<FilterListItem<TModel>>(includeSelf: true);
                item?.Redraw();
            }
        }

        void Refresh()
        {
            // Resetting ItemsSource would otherwise lose the scroll position, so the offset is
            // saved and restored around it.
            Vector offset = mScrollViewer.Offset;

            // Clearing ItemsSource first makes the control reload even when the same list instance
            // is reassigned after an in-place sort.
            mList.ItemsSource = null;
            // A non-null text-filter subset takes precedence over the full list.
            mList.ItemsSource = mFilteredModels ?? mModels;
            mScrollViewer.Offset = offset;
            SetupEmptyStateVisibility();
        }

        void SetupEmptyStateVisibility()
        {
            if (mList.Items.Count == 0)
            {
                ShowEmptyStatePanel();
                return;
            }

            HideEmptyStatePanel();
        }

        void ShowEmptyStatePanel()
        {
            // Children[0] always exists because BuildComponents adds the scroll viewer before the
            // first Refresh.
            if (Children[0] == mEmptyStatePanel)
                return;

            Children.Clear();

            this.AddChildren<Panel>(null, null, mEmptyStatePanel, null, null);
        }

        void HideEmptyStatePanel()
        {
            if (Children[0] == mScrollViewer)
                return;

            Children.Clear();

            this.AddChildren<ScrollViewer>(null, null, mScrollViewer, null, null);
        }

        void BuildComponents(
            Func<string> fetchFilterText,
            out Panel emptyStatePanel,
            out ItemsControl list,
            out ScrollViewer scrollViewer)
        {
            BuildEmptyStatePanel(out emptyStatePanel);

            list = new ItemsControl();
            // A virtualizing panel creates row containers only for visible items, which is why
            // redraws walk realized containers only.
            list.ItemsPanel = new FuncTemplate<Panel>(() => new VirtualizingStackPanel());
            list.DataTemplates.Add(new FuncDataTemplate<TModel>(
                (model, _) => new FilterListItem<TModel>(model, fetchFilterText, this), true));
            list.Margin = ControlBuilder.Margin.DefaultVertical;

            scrollViewer = new ScrollViewer();
            scrollViewer.Content = list;
            this.AddChildren<ScrollViewer>(null, null, scrollViewer, null, null);
        }

        static void BuildEmptyStatePanel(out Panel emptyStatePanel)
        {
            // The empty-state panel is built once and swapped in and out of Children, never
            // recreated.
            emptyStatePanel = new StackPanel();
            emptyStatePanel.HorizontalAlignment = HorizontalAlignment.Center;
            emptyStatePanel.VerticalAlignment = VerticalAlignment.Center;
            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.Empty));
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.InactiveDialogText);
            textBlock.Margin = new Thickness(20);
            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.TextWrapping = TextWrapping.Wrap;
            emptyStatePanel.Children.Add(textBlock);
        }

        List<TModel> mModels;
        /// <summary>
        /// Null means no text filter is active. A non-null, possibly empty list is the matching
        /// subset.
        /// </summary>
        List<TModel> mFilteredModels;

        readonly ScrollViewer mScrollViewer;
        readonly ItemsControl mList;
        readonly Panel mEmptyStatePanel;
        readonly IFilterPopup mFilterPopup;

        /// <summary>
        /// Selection changes call UpdateButtonsEnabled first and ApplyFilterFromSelectedModels
        /// second.
        /// </summary>
        internal interface IFilterPopup
        {
            void UpdateButtonsEnabled(TFilter filter);
            void ApplyFilterFromSelectedModels();
        }
    }
}
