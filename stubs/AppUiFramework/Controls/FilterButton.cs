// Stand-in for the maker's AppUiFramework.Controls.FilterButton: the button of a filter bar. It
// shows its title and the filter it applies, opens its flyout, and has a clear button while a
// filter is shown.
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class FilterButton : Button
    {
        /// <summary>
        /// The clear button was clicked; the button already shows no filter.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ClearFilterClick;

        public string Title
        {
            get { return mTitle.Text; }
            set { mTitle.Text = value; }
        }

        public string FilterText
        {
            get { return mFilterText.Text; }
            set
            {
                mFilterText.Text = value;
                UpdateClearButton();
            }
        }

        public string FilterTooltipText
        {
            get { return ToolTip.GetTip(this) as string; }
            set { ToolTip.SetTip(this, string.IsNullOrEmpty(value) ? null : value); }
        }

        public bool AllowClearFilter
        {
            get { return mbAllowClearFilter; }
            set
            {
                mbAllowClearFilter = value;
                UpdateClearButton();
            }
        }

        public FilterButton()
        {
            mTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            mFilterText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            mClearButton = new Button
            {
                Content = "\u2715",
                Padding = new Thickness(4, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                IsVisible = false
            };
            mClearButton.Click += ClearButton_Click;

            DockPanel content = new DockPanel();
            DockPanel.SetDock(mTitle, Dock.Left);
            DockPanel.SetDock(mClearButton, Dock.Right);
            content.Children.Add(mTitle);
            content.Children.Add(mClearButton);
            content.Children.Add(mFilterText);
            mFilterText.Margin = new Thickness(6, 0, 0, 0);

            Content = content;
            Margin = new Thickness(2, 0);
        }

        /// <summary>
        /// The filter popups are wider than a flyout's default width: the flyout shows them at
        /// their own size.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == FlyoutProperty && change.NewValue is Flyout flyout)
                flyout.Opened += (sender, e) =>
                {
                    if ((flyout.Content as Control)?.Parent is FlyoutPresenter presenter)
                        presenter.MaxWidth = presenter.MaxHeight = double.PositiveInfinity;
                };
        }

        /// <summary>
        /// The filter popups' fixed heights are made for the framework's compact calendars: a
        /// month's days take 6 rows of 28 pixels.
        /// </summary>
        static FilterButton()
        {
            TemplateAppliedEvent.AddClassHandler<CalendarItem>((item, e) =>
            {
                if (e.NameScope.Find<Grid>("PART_MonthView") is not Grid monthView)
                    return;

                monthView.MinHeight = 0;
                foreach (CalendarDayButton day in monthView.Children.OfType<CalendarDayButton>())
                {
                    day.MinHeight = 28;
                    day.MinWidth = 32;
                }
            });
        }

        void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            FilterText = string.Empty;
            ClearFilterClick?.Invoke(this, e);
        }

        void UpdateClearButton()
        {
            mClearButton.IsVisible = mbAllowClearFilter && !string.IsNullOrEmpty(mFilterText.Text);
        }

        protected override Type StyleKeyOverride { get { return typeof(Button); } }

        bool mbAllowClearFilter = true;

        readonly TextBlock mTitle;
        readonly TextBlock mFilterText;
        readonly Button mClearButton;
    }
}
