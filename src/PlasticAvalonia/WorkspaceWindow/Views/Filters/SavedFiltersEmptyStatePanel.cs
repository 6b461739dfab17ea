/*
 * Shows one centered, wrapping line of localized text in the supportive-text theme brush.
 * SavedFiltersPanel shows it in place of its list when there are no saved filters.
 */
using Avalonia.Media;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    public class SavedFiltersEmptyStatePanel : Avalonia.Controls.StackPanel
    {
        public SavedFiltersEmptyStatePanel()
        {
            BuildComponents();
        }

        void BuildComponents()
        {
            // Centering the stack panel itself keeps the message in the middle of the area the
            // parent gives it, not at its top-left corner.
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            Avalonia.Controls.TextBlock textBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.SavedFilterEmptyState));

            textBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.SupportiveText);
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DialogButtonsMargin;
            textBlock.TextAlignment = TextAlignment.Center;
            // Wrapping with centered alignment lets a long message break over several centered
            // lines instead of being cut off in a narrow panel.
            textBlock.TextWrapping = TextWrapping.Wrap;

            Children.Add(textBlock);
        }
    }
}
