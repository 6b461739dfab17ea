// Stand-in for the maker's AppUiFramework.Controls.ButtonGroup: a row of segments of which one is
// selected at a time.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public class ButtonGroup : StackPanel, IDisposable
    {
        public event EventHandler<EventArgs> SelectedSegmentChanged;

        /// <summary>
        /// The index of the selected segment; setting it selects that segment.
        /// </summary>
        public int SelectedSegment
        {
            get { return mSegments.FindIndex(s => s.IsChecked == true); }
            set
            {
                bool wasUpdating = mbUpdating;
                mbUpdating = true;

                for (int i = 0; i < mSegments.Count; i++)
                    mSegments[i].IsChecked = i == value;

                mbUpdating = wasUpdating;
            }
        }

        public ButtonGroup()
        {
            Orientation = Orientation.Horizontal;
        }

        public void AddSegments(params string[] texts)
        {
            foreach (string text in texts)
            {
                ToggleButton segment = new ToggleButton { Content = text };
                segment.IsCheckedChanged += Segment_IsCheckedChanged;
                mSegments.Add(segment);
                Children.Add(segment);
            }
        }

        public void Dispose()
        {
            foreach (ToggleButton segment in mSegments)
                segment.IsCheckedChanged -= Segment_IsCheckedChanged;

            SelectedSegmentChanged = null;
        }

        /// <summary>
        /// A click on the selected segment keeps it selected; a click on another one selects it
        /// alone and tells the listeners.
        /// </summary>
        void Segment_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            ToggleButton segment = (ToggleButton)sender;

            if (mbUpdating)
                return;

            bool bIsNewSelection = segment.IsChecked == true;
            SelectedSegment = mSegments.IndexOf(segment);

            if (bIsNewSelection)
                SelectedSegmentChanged?.Invoke(this, EventArgs.Empty);
        }

        bool mbUpdating;
        readonly List<ToggleButton> mSegments = new List<ToggleButton>();
    }
}
