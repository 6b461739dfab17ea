// Stand-in for the maker's AppUiFramework radio selector: a radio button with a tip below it. The
// selectors that one owner builds are one choice; a click that checks one tells the owner.
using System;
using System.Runtime.CompilerServices;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.ControlBuilder;

namespace AppUiFramework.Controls
{
    public class RadioButtonSelectorPanel : StackPanel
    {
        public readonly RadioButton RadioButton;

        public RadioButtonSelectorPanel(string text, string tip, Action<RadioButtonSelectorPanel> onSelected)
        {
            mOnSelected = onSelected;

            RadioButton = new RadioButton { Content = text, GroupName = GetGroupName(onSelected) };
            RadioButton.Click += RadioButton_Click;

            TextBlock tipText = TextBlocks.CreateMultilineTextBlock(tip);
            tipText.Margin = new Avalonia.Thickness(28, 0, 0, 0);

            Children.Add(RadioButton);
            Children.Add(tipText);
        }

        public void SetChecked(bool isChecked)
        {
            RadioButton.IsChecked = isChecked;
        }

        public bool IsChecked()
        {
            return RadioButton.IsChecked == true;
        }

        public void Dispose()
        {
            RadioButton.Click -= RadioButton_Click;
        }

        void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsChecked())
                mOnSelected(this);
        }

        static string GetGroupName(Action<RadioButtonSelectorPanel> onSelected)
        {
            return mGroupNames.GetValue(onSelected.Target ?? onSelected.Method, owner => Guid.NewGuid().ToString());
        }

        readonly Action<RadioButtonSelectorPanel> mOnSelected;

        static readonly ConditionalWeakTable<object, string> mGroupNames = new ConditionalWeakTable<object, string>();
    }
}
