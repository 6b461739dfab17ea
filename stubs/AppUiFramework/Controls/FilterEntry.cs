// Stand-in for the maker's AppUiFramework.FilterEntry: a text box whose text filters a table as
// it is typed; Ctrl+F in the owner window goes to it.
using System;

using Avalonia.Controls;
using Avalonia.Input;

using PlasticGui;

namespace AppUiFramework
{
    public class FilterEntry : Border, IDisposable
    {
        public FilterEntry(IFilterableTable table, Control owner)
        {
            mTable = table;
            mOwner = owner;

            mTextBox = new TextBox { Watermark = "Filter", MinWidth = 200 };
            mTextBox.TextChanged += TextBox_TextChanged;
            mOwner.KeyDown += Owner_KeyDown;

            Child = mTextBox;
        }

        public Filter GetFilter()
        {
            return new Filter(GetText());
        }

        public string GetText()
        {
            return mTextBox.Text ?? string.Empty;
        }

        public void ClearFilter()
        {
            mTextBox.Text = string.Empty;
        }

        /// <summary>
        /// The box takes the width its container gives it, however narrow.
        /// </summary>
        public void EnableDynamicWidth()
        {
            mTextBox.MinWidth = 0;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
        }

        public void SetFocus()
        {
            mTextBox.Focus();
        }

        public void Dispose()
        {
            mTextBox.TextChanged -= TextBox_TextChanged;
            mOwner.KeyDown -= Owner_KeyDown;
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            mTable.ApplyFilter(GetFilter());
        }

        void Owner_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F || !e.KeyModifiers.HasFlag(KeyModifiers.Control))
                return;

            SetFocus();
            e.Handled = true;
        }

        readonly IFilterableTable mTable;
        readonly Control mOwner;
        readonly TextBox mTextBox;
    }
}
