// Stand-in for the maker's AppUiFramework.Controls.DropDownTextBox: a text box with a button that
// drops down a list of texts; picking one puts it in the box.
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace AppUiFramework.Controls
{
    public class DropDownTextBox : TextBox
    {
        /// <summary>
        /// The list that drops down (a ListBox).
        /// </summary>
        public Control DropDown { get { return mList; } }

        public DropDownTextBox(string text, ContextMenu contextMenu)
        {
            Text = text;
            ContextMenu = contextMenu;

            mList = new ListBox { MinWidth = 300, MaxHeight = 300 };
            mList.Tapped += List_Tapped;

            mFlyout = new Flyout { Content = mList, Placement = PlacementMode.BottomEdgeAlignedRight };
            InnerRightContent = new Button
            {
                Content = "\u25BE",
                Padding = new Thickness(6, 0),
                Flyout = mFlyout
            };
        }

        public void FillItems(string[] items)
        {
            mItems = new List<string>(items);
            mList.ItemsSource = mItems;
        }

        public int IndexOfItem(string item)
        {
            return mItems.IndexOf(item);
        }

        /// <summary>
        /// A tap on an item, selected or not, picks it.
        /// </summary>
        void List_Tapped(object sender, Avalonia.Input.TappedEventArgs e)
        {
            if (mList.SelectedItem is not string item)
                return;

            Text = item;
            CaretIndex = item.Length;
            mFlyout.Hide();
        }

        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        List<string> mItems = new List<string>();

        readonly ListBox mList;
        readonly Flyout mFlyout;
    }
}
