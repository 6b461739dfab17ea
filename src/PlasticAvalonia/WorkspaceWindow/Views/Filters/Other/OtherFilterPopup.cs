/*
 * Shows three toggle switches that turn display options in a WorkspaceUIConfiguration on or off:
 * relevant changesets only, pending-to-merge branches only, and related branches. SetConfig must
 * run before any switch is clicked, because the click handlers write into mConfig, which stays
 * null until then. Each handler ignores a sender that is not a ToggleSwitch and an indeterminate
 * state. Otherwise it records a feature-use event and copies the new state into the config. It
 * then calls SaveFilter, which saves the config for the workspace, reapplies the view's filter and
 * notifies the listener. ResetFilterSelection only unchecks the switches; it neither edits nor
 * saves the config.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using static PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Other
{
    internal class OtherFilterPopup : StackPanel
    {
        internal ToggleSwitch RelevantChangesToggleSwitch { get { return mRelevantChangesToggleSwitch; } }
        internal ToggleSwitch PendingToMergeToggleSwitch { get { return mPendingToMergeToggleSwitch; } }
        internal ToggleSwitch RelatedToggleSwitch { get { return mRelatedToggleSwitch; } }

        internal OtherFilterPopup(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IFilterableView filterableView,
            IFilterChangeListener filterChangeListener)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mFilterableView = filterableView;
            mFilterChangeListener = filterChangeListener;

            BuildComponents();
        }

        /// <summary>
        /// The config reference is kept, not copied, so later clicks change this same object before
        /// it is saved.
        /// </summary>
        internal void SetConfig(WorkspaceUIConfiguration config)
        {
            mConfig = config;

            mRelevantChangesToggleSwitch.IsChecked = config.DisplayOptions.DisplayOnlyRelevantChangesets;
            mPendingToMergeToggleSwitch.IsChecked = config.DisplayOptions.DisplayOnlyPendingToMergeBranches;
            mRelatedToggleSwitch.IsChecked = config.DisplayOptions.ShowRelatedBranches;
        }

        /// <summary>
        /// This changes only what the switches show; mConfig keeps its values until a switch is
        /// clicked again.
        /// </summary>
        internal void ResetFilterSelection()
        {
            mRelevantChangesToggleSwitch.IsChecked = false;
            mPendingToMergeToggleSwitch.IsChecked = false;
            mRelatedToggleSwitch.IsChecked = false;
        }

        /// <summary>
        /// Each handler is removed with the same delegate and translator used in
        /// CreateToggleSwitch.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mRelevantChangesToggleSwitch, RelevantChangesToggleSwitch_Clicked, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mPendingToMergeToggleSwitch, PendingToMergeToggleSwitch_Clicked, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mRelatedToggleSwitch, RelatedToggleSwitch_Clicked, mEventsTranslator);
        }

        /// <summary>
        /// The three click handlers follow the same steps and differ only in the tracked text and
        /// the display option they set.
        /// </summary>
        void RelevantChangesToggleSwitch_Clicked(object sender, EventArgs args)
        {
            ToggleSwitch toggleSwitch = sender as ToggleSwitch;

            if (toggleSwitch == null)
                return;

            // IsChecked is a nullable bool; null is the indeterminate state, and returning here
            // leaves the config and the saved file unchanged.
            if (toggleSwitch.IsChecked == null)
                return;

            TrackFeatureUseEvent.For(
                mRepSpec, "other filter show only relevant button click");

            // The switch has already flipped when Click fires, so this stores the new state: for
            // example, turning the switch on sets DisplayOnlyRelevantChangesets to true.
            mConfig.DisplayOptions.DisplayOnlyRelevantChangesets =
                toggleSwitch.IsChecked.Value;

            SaveFilter();
        }

        void PendingToMergeToggleSwitch_Clicked(object sender, EventArgs args)
        {
            ToggleSwitch toggleSwitch = sender as ToggleSwitch;

            if (toggleSwitch == null)
                return;

            if (toggleSwitch.IsChecked == null)
                return;

            TrackFeatureUseEvent.For(
                mRepSpec, "other filter exclude already merged button click");

            mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches =
                toggleSwitch.IsChecked.Value;

            SaveFilter();
        }

        void RelatedToggleSwitch_Clicked(object sender, EventArgs args)
        {
            ToggleSwitch toggleSwitch = sender as ToggleSwitch;

            if (toggleSwitch == null)
                return;

            if (toggleSwitch.IsChecked == null)
                return;

            TrackFeatureUseEvent.For(
                mRepSpec, "other filter include related button click");

            mConfig.DisplayOptions.ShowRelatedBranches =
                toggleSwitch.IsChecked.Value;

            SaveFilter();
        }

        /// <summary>
        /// The config is saved before the filter is applied, and the listener hears about the
        /// change last, after the view has been refiltered.
        /// </summary>
        void SaveFilter()
        {
            mConfig.Save(mWkInfo);

            mFilterableView.ApplyFilter();

            mFilterChangeListener.FiltersChanged();
        }

        void BuildComponents()
        {
            // DIALOG_WIDTH fixes the popup at 400 so the multiline explanations wrap inside it.
            Width = DIALOG_WIDTH;

            Children.Add(CreateContentArea());
        }

        Panel CreateContentArea()
        {
            // The switch fields are assigned here, during construction, so they are never null
            // when SetConfig or Dispose runs.
            mRelevantChangesToggleSwitch = CreateToggleSwitch(
                RelevantChangesToggleSwitch_Clicked);

            mPendingToMergeToggleSwitch = CreateToggleSwitch(
                PendingToMergeToggleSwitch_Clicked);

            mRelatedToggleSwitch = CreateToggleSwitch(
                RelatedToggleSwitch_Clicked);

            Panel panel = EntriesPacker.CreateVPanel(div: 10,
                CreateOptionLine(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RelevantChangesToggleTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RelevantChangesToggleExplainText),
                    mRelevantChangesToggleSwitch),
                CreateOptionLine(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingToMergeToggleTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingToMergeToggleExplainText),
                    mPendingToMergeToggleSwitch),
                CreateOptionLine(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RelatedToggleTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RelatedToggleExplainText),
                    mRelatedToggleSwitch));

            // The margin is 15 on the left, top and bottom, and 10 on the right.
            panel.Margin = new Thickness(15, 15, 10, 15);

            return panel;
        }

        ToggleSwitch CreateToggleSwitch(
            EventHandler<Avalonia.Interactivity.RoutedEventArgs> eventHandler)
        {
            ToggleSwitch result = ToggleSwitches.CreateToggleSwitch();

            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            // Hooking through EventExceptionsCatcher with mEventsTranslator is what lets Dispose
            // unhook the same handler later.
            EventExceptionsCatcher.SetClickEvent(result, eventHandler, mEventsTranslator);

            // Clearing OnContent and OffContent leaves the switch with no on or off label beside
            // it.
            result.OnContent = null;
            result.OffContent = null;

            return result;
        }

        /// <summary>
        /// It takes a Button, which a ToggleSwitch is, so any of the three switches can be placed
        /// next to its title and explanation.
        /// </summary>
        static Panel CreateOptionLine(string title, string explanation, Button button)
        {
            TextBlock titleTextBlock = TextBlocks.CreateTextBlock(title);
            titleTextBlock.FontWeight = FontWeight.SemiBold;

            TextBlock explanationTextBlock = TextBlocks.CreateMultilineLabelTextBlock(explanation);
            explanationTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            explanationTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.Small);

            return new DockPanel().AddChildren(
                titleTextBlock, null, explanationTextBlock, button, null,
                DockPanelChildrenOrder.NonClient);
        }

        /// <summary>
        /// mConfig is not readonly because SetConfig replaces it after construction.
        /// </summary>
        WorkspaceUIConfiguration mConfig;
        ToggleSwitch mRelevantChangesToggleSwitch;
        ToggleSwitch mPendingToMergeToggleSwitch;
        ToggleSwitch mRelatedToggleSwitch;

        const int DIALOG_WIDTH = 400;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly IFilterableView mFilterableView;
        readonly IFilterChangeListener mFilterChangeListener;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// The owner implements this to learn about every toggle change once it has been saved and
        /// applied.
        /// </summary>
        internal interface IFilterChangeListener
        {
            void FiltersChanged();
        }
    }
}
