// Stand-in for the maker's AppUiFramework.Controls.AvatarImage: the avatars can't be had, so a
// user shows as a circle with the first letter of the name; a group as a square.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace AppUiFramework.Controls
{
    public class AvatarImage : Border
    {
        public string UserName
        {
            get { return mUserName; }
            set
            {
                mUserName = value;
                mInitial.Text = string.IsNullOrEmpty(value) ? string.Empty : value.Substring(0, 1).ToUpperInvariant();
            }
        }

        public bool IsGroup
        {
            get { return mbIsGroup; }
            set
            {
                mbIsGroup = value;
                CornerRadius = new CornerRadius(value ? 3 : 11);
            }
        }

        public AvatarImage()
        {
            mInitial = new TextBlock
            {
                FontSize = 11,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            Background = Brushes.SlateGray;
            CornerRadius = new CornerRadius(11);
            Child = mInitial;
        }

        string mUserName;
        bool mbIsGroup;

        readonly TextBlock mInitial;
    }
}
