// Stand-in for the maker's AppUiFramework.Theme: the theme's brushes, paddings and corners as plain
// values.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeBrushes
    {
        public enum Name
        {
            Normal,
            Error,
            Warning,
            WindowBackground,
            BorderTextEdit,
            PrimaryButtonBackground,
            Link,
            CreateAccountDialogBackground,
            TextBox_Text_Error,
            Text,
            ProviderGoogleBackground,
            NotificationError,
            NotificationInformation,
            MessageInfoForeground,
            MessageErrorForeground,
            ErrorText,
            DialogPanelBackground,
            WelcomeWindowBackground,
            InputBackground,
            ForegroundLight,
            EmptyStateImageForeground,
            BorderUnfocused,
            GlyphsNormal,
            InactiveDialogText,
            HighlightAlternative,
            DialogText,
            SupportiveText,
            ActivityBarIcon,
            CodeReview,
            CodeReviewReviewed,
            CodeReviewReworkRequired,
            Visual
        }

        /// <summary>
        /// The same brush instance on every call, so callers can compare a control's brush with it.
        /// </summary>
        public static IBrush GetBrush(Name name)
        {
            return mBrushes[name];
        }

        static readonly Dictionary<Name, IBrush> mBrushes = new Dictionary<Name, IBrush>
        {
            { Name.Normal, new SolidColorBrush(Color.Parse("#1F1F1F")) },
            { Name.Error, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.Warning, new SolidColorBrush(Color.Parse("#9D5D00")) },
            { Name.WindowBackground, new SolidColorBrush(Color.Parse("#F3F3F3")) },
            { Name.BorderTextEdit, new SolidColorBrush(Color.Parse("#C8C8C8")) },
            { Name.PrimaryButtonBackground, new SolidColorBrush(Color.Parse("#0067C0")) },
            { Name.Link, new SolidColorBrush(Color.Parse("#0067C0")) },
            { Name.CreateAccountDialogBackground, new SolidColorBrush(Color.Parse("#FFFFFF")) },
            { Name.TextBox_Text_Error, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.Text, new SolidColorBrush(Color.Parse("#5C5C5C")) },
            { Name.ProviderGoogleBackground, new SolidColorBrush(Color.Parse("#FFFFFF")) },
            { Name.NotificationError, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.NotificationInformation, new SolidColorBrush(Color.Parse("#0F7B0F")) },
            { Name.MessageInfoForeground, new SolidColorBrush(Color.Parse("#0067C0")) },
            { Name.MessageErrorForeground, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.ErrorText, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.DialogPanelBackground, new SolidColorBrush(Color.Parse("#FFFFFF")) },
            { Name.WelcomeWindowBackground, new SolidColorBrush(Color.Parse("#FFFFFF")) },
            { Name.InputBackground, new SolidColorBrush(Color.Parse("#FFFFFF")) },
            { Name.ForegroundLight, new SolidColorBrush(Color.Parse("#8A8A8A")) },
            { Name.EmptyStateImageForeground, new SolidColorBrush(Color.Parse("#8A8A8A")) },
            { Name.BorderUnfocused, new SolidColorBrush(Color.Parse("#C8C8C8")) },
            { Name.GlyphsNormal, new SolidColorBrush(Color.Parse("#5C5C5C")) },
            { Name.InactiveDialogText, new SolidColorBrush(Color.Parse("#8A8A8A")) },
            { Name.HighlightAlternative, new SolidColorBrush(Color.Parse("#0067C0")) },
            { Name.DialogText, new SolidColorBrush(Color.Parse("#1F1F1F")) },
            { Name.SupportiveText, new SolidColorBrush(Color.Parse("#6E6E6E")) },
            { Name.ActivityBarIcon, new SolidColorBrush(Color.Parse("#5C5C5C")) },
            { Name.CodeReview, new SolidColorBrush(Color.Parse("#9D5D00")) },
            { Name.CodeReviewReviewed, new SolidColorBrush(Color.Parse("#0F7B0F")) },
            { Name.CodeReviewReworkRequired, new SolidColorBrush(Color.Parse("#C42B1C")) },
            { Name.Visual, new SolidColorBrush(Color.Parse("#5C5C5C")) }
        };
    }

    /// <summary>
    /// Corner_6 rounds all corners; Corner_8 only the left ones and Corner_7 only the right ones,
    /// for two boxes that join side by side.
    /// </summary>
    public static class ThemeCornerRadius
    {
        public enum Name { Corner_6, Corner_7, Corner_8, Default }

        public static CornerRadius GetCornerRadius(Name name)
        {
            switch (name)
            {
                case Name.Corner_7:
                    return new CornerRadius(0, 4, 4, 0);
                case Name.Corner_8:
                    return new CornerRadius(4, 0, 0, 4);
                default:
                    return new CornerRadius(4);
            }
        }
    }

    public static class ThemePaddings
    {
        public enum Name { DefaultPanel }

        public static Thickness GetPadding(Name name)
        {
            return new Thickness(8);
        }
    }

    public static class ThemeFontSizes
    {
        public enum Name
        {
            EntriesLabel, EntriesText, SigninPageInput, SigninPageButton, Small, Tiny,
            ControlSmall, ControlSmallSide, NotificationDetails
        }

        public static double GetFontSize(Name name)
        {
            switch (name)
            {
                case Name.SigninPageInput:
                case Name.SigninPageButton:
                    return 15;
                case Name.Small:
                case Name.ControlSmall:
                case Name.NotificationDetails:
                    return 12;
                case Name.ControlSmallSide:
                    return 11;
                case Name.Tiny:
                    return 10;
                default:
                    return 14;
            }
        }
    }

    public static class ThemeMetrics
    {
        public enum Name { LinkLabel_HeightOneLine, LinkLabelFontSize, TextBlockMinHeight }

        public static double GetMetric(Name name)
        {
            return name == Name.LinkLabelFontSize ? 14 : 20;
        }
    }
}
