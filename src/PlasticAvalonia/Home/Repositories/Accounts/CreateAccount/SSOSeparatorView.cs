/*
 * Builds a horizontal divider of two lines with a localized connecting word between them, all on
 * one row. A three-column grid gives the word only the width it needs and splits what is left
 * equally between the two lines.
 */
using PlasticGui;
using PlasticGui.Configuration.CloudEdition.Welcome;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal static class SSOSeparatorView
    {
        internal static Panel Build()
        {
            Grid container = new Grid();
            container.Margin = ControlBuilder.Margin.DefaultVertical;

            ColumnDefinition col1 = new ColumnDefinition();
            ColumnDefinition col2 = new ColumnDefinition();
            ColumnDefinition col3 = new ColumnDefinition();

            col1.Width = new GridLength(1, GridUnitType.Star);
            col2.Width = new GridLength(1, GridUnitType.Auto);
            col3.Width = new GridLength(1, GridUnitType.Star);

            container.ColumnDefinitions.Add(col1);
            container.ColumnDefinitions.Add(col2);
            container.ColumnDefinitions.Add(col3);

            Panel separator1 = CreateSeparator();
            Panel separator2 = CreateSeparator();

            TextBlock or = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.OrConnect));

            // A two-value Thickness is horizontal then vertical, so 15 units of space sit left and
            // right of the word and none above or below.
            or.Margin = new Thickness(OR_MARGIN, 0);

            Grid.SetColumn(separator1, 0);
            Grid.SetColumn(or, 1);
            Grid.SetColumn(separator2, 2);

            container.Children.Add(separator1);
            container.Children.Add(or);
            container.Children.Add(separator2);

            return container;
        }

        static Panel CreateSeparator()
        {
            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();
            // Centring vertically keeps each thin line level with the middle of the text.
            separator.VerticalAlignment = VerticalAlignment.Center;

            return separator;
        }

        const int OR_MARGIN = 15;
    }
}
