// Stand-in for the maker's AppUiFramework.ControlBuilder: factories of plain Avalonia controls in
// the framework's look.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Margin
    {
        public static readonly Thickness DefaultTop = new Thickness(0, 10, 0, 0);
        public static readonly Thickness DefaultBottom = new Thickness(0, 0, 0, 10);
        public static readonly Thickness DefaultVertical = new Thickness(0, 10, 0, 10);
        public static readonly Thickness DefaultLeft = new Thickness(10, 0, 0, 0);
        public static readonly Thickness DefaultRight = new Thickness(0, 0, 10, 0);
        public static readonly Thickness DefaultHorizontal = new Thickness(5, 0, 5, 0);
        public static readonly Thickness DialogButtonsMargin = new Thickness(10);
    }

    public static class TextBoxes
    {
        public static TextBox CreateTextBox()
        {
            return new TextBox { Text = string.Empty };
        }

        public static TextBox CreateTextBox(string text)
        {
            return new TextBox { Text = text ?? string.Empty };
        }

        /// <summary>
        /// A read-only, borderless text box that wraps: a label whose text can be selected.
        /// </summary>
        public static TextBox CreateSelectableMultilineLabel()
        {
            return new TextBox
            {
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                MinHeight = 0
            };
        }

        /// <summary>
        /// Starts with an empty text, so reading it before typing gives "" and not null.
        /// </summary>
        public static TextBox CreatePasswordTextBox()
        {
            return new TextBox { PasswordChar = '\u2022', Text = string.Empty };
        }

        public static AppUiFramework.Controls.DropDownTextBox CreateDropDownTextBox(string text, ContextMenu contextMenu)
        {
            return new AppUiFramework.Controls.DropDownTextBox(text, contextMenu);
        }
    }

    public static class TextBlocks
    {
        public static TextBlock CreateTextBlock()
        {
            return CreateTextBlock(null);
        }

        public static TextBlock CreateTextBlock(string text)
        {
            return new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
        }

        public static TextBlock CreateMultilineTextBlock(string text)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        }

        public static TextBlock CreateMultilineLabelTextBlock(string text)
        {
            return CreateLabelTextBlock(text);
        }

        /// <summary>
        /// A text block whose tooltip is its text, for texts that may be cut.
        /// </summary>
        public static TextBlock CreateTextBlockAutoTooltip()
        {
            TextBlock result = CreateTextBlock();
            result.PropertyChanged += (sender, e) =>
            {
                if (e.Property == TextBlock.TextProperty)
                    ToolTip.SetTip(result, result.Text);
            };
            return result;
        }

        public static TextBlock CreateBoldTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.FontWeight = FontWeight.Bold;
            return result;
        }

        public static TextBlock CreateLabelTextBlock(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Normal);
            return result;
        }

        public static void AddH2Class(TextBlock textBlock)
        {
            textBlock.Classes.Add("h2");
            textBlock.FontSize = 20;
        }

        public static TextBlock CreateTitle(string text)
        {
            TextBlock result = CreateTextBlock(text);
            AddH2Class(result);
            return result;
        }

        /// <summary>
        /// The message of an empty view: larger, centered.
        /// </summary>
        public static TextBlock CreateEmptyStateMessage(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            result.FontSize = 16;
            result.TextAlignment = TextAlignment.Center;
            result.HorizontalAlignment = HorizontalAlignment.Center;
            return result;
        }

        public static void AddH4Class(TextBlock textBlock)
        {
            textBlock.Classes.Add("h4");
            textBlock.FontSize = 16;
            textBlock.FontWeight = FontWeight.SemiBold;
        }
    }

    public static class Buttons
    {
        public static Button CreateButton()
        {
            return CreateButton((string)null);
        }

        /// <summary>
        /// The sign-in buttons of the providers: GitHub, Azure DevOps and the like are outlined,
        /// Unity is dark, Google is white, email is plain.
        /// </summary>
        public static void SetSignInWithProviderStyle(Button button)
        {
            SetSignInStyle(button, Brushes.White, Brushes.Black, ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit));
        }

        public static void SetSignInWithUnityStyle(Button button)
        {
            SetSignInStyle(button, Brushes.Black, Brushes.White, Brushes.Black);
        }

        public static void SetSignInWithGoogleStyle(Button button)
        {
            SetSignInStyle(button, Brushes.White, Brushes.Black, ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit));
        }

        public static void SetSignInWithEmailStyle(Button button)
        {
            SetSignInStyle(button, ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowBackground), Brushes.Black,
                ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit));
        }

        static void SetSignInStyle(Button button, IBrush background, IBrush foreground, IBrush border)
        {
            button.Background = background;
            button.Foreground = foreground;
            button.BorderBrush = border;
            button.BorderThickness = new Thickness(1);
        }

        public static Button CreateButton(string text)
        {
            return new Button { Content = text, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
        }

        /// <summary>
        /// A button that shows an image, with a tooltip.
        /// </summary>
        public static Button CreateButton(IImage image, string tooltip)
        {
            Button result = new Button { Content = new Image { Source = image, Width = 16, Height = 16 } };
            ToolTip.SetTip(result, tooltip);
            return result;
        }

        /// <summary>
        /// The image of a small button, 16 by 16.
        /// </summary>
        public static Control CreateSmallButtonImage(IImage image)
        {
            return Images.CreateImage(image, SMALL_IMAGE_SIZE);
        }

        /// <summary>
        /// An image button with no border or background, with a tooltip.
        /// </summary>
        public static Button CreateSmallLinkButton(IImage image, string tooltip)
        {
            Button result = CreateSmallFlatButton(image, tooltip);
            result.Cursor = new Cursor(StandardCursorType.Hand);
            return result;
        }

        /// <summary>
        /// A flat image button that opens the menu below it when clicked.
        /// </summary>
        public static Button CreateSmallFlatDropDownButton(IImage image, ContextMenu menu)
        {
            Button result = CreateSmallFlatButton(image, null);
            result.ContextMenu = menu;
            result.Click += (sender, e) => menu.Open(result);
            return result;
        }

        const double SMALL_IMAGE_SIZE = 16;

        /// <summary>
        /// The Fluent theme's accent button.
        /// </summary>
        public static Button CreatePrimaryButton(string text)
        {
            Button result = CreateButton(text);
            result.Classes.Add("accent");
            return result;
        }

        /// <summary>
        /// A small borderless button that shows an image, with a tooltip.
        /// </summary>
        public static Button CreateSmallFlatButton(IImage image, string tooltip)
        {
            Button result = CreateButton(image, tooltip);
            result.Padding = new Thickness(2);
            result.MinWidth = 0;
            result.Background = Brushes.Transparent;
            result.BorderThickness = new Thickness(0);
            return result;
        }

        public static RadioButton CreateRadioButton(string text)
        {
            return new RadioButton { Content = text };
        }

        /// <summary>
        /// A button that looks like a link: no border or background, link colour, hand cursor.
        /// </summary>
        public static Button CreateLinkLabel(string text)
        {
            return new Button
            {
                Content = text,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
        }
    }

    public static class ButtonGroups
    {
        public static AppUiFramework.Controls.ButtonGroup CreateButtonGroup()
        {
            return new AppUiFramework.Controls.ButtonGroup();
        }
    }

    public static class ProgressBars
    {
        public static ProgressBar CreateProgressBar()
        {
            return new ProgressBar { Minimum = 0, Maximum = 100 };
        }

        public static ProgressBar CreateProgressRing()
        {
            return CreateRing(16);
        }

        public static ProgressBar CreateMediumProgressRing()
        {
            return CreateRing(32);
        }

        static ProgressBar CreateRing(double size)
        {
            return new ProgressBar
            {
                IsIndeterminate = true,
                Width = size,
                MinWidth = size,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }

    public static class Images
    {
        public static Image CreateImage()
        {
            return new Image();
        }

        public static Image CreateImage(IImage image)
        {
            return new Image { Source = image };
        }

        public static Image CreateImage(IImage image, double width, double height)
        {
            return new Image { Source = image, Width = width, Height = height };
        }

        public static Image CreateImage(IImage image, double size)
        {
            return new Image { Source = image, Width = size, Height = size };
        }
    }

    public static class ComboBoxes
    {
        public static ComboBox CreateComboBox(bool isEditable)
        {
            return new ComboBox { IsEditable = isEditable, MinWidth = 200, HorizontalAlignment = HorizontalAlignment.Stretch };
        }
    }

    public static class Panels
    {
        /// <summary>
        /// Centers the content both ways in the space it is given.
        /// </summary>
        public static Panel CreateCenteredContentPanel(Control content)
        {
            content.HorizontalAlignment = HorizontalAlignment.Center;
            content.VerticalAlignment = VerticalAlignment.Center;

            Grid result = new Grid();
            result.Children.Add(content);
            return result;
        }
    }

    public static class Checkboxes
    {
        public static CheckBox CreateCheckBox(object content = null)
        {
            return new CheckBox { Content = content };
        }
    }

    public static class ToggleSwitches
    {
        public static ToggleSwitch CreateToggleSwitch()
        {
            return new ToggleSwitch();
        }
    }

    public static class Separators
    {
        public static Panel CreateHorizontalSeparator()
        {
            return new Panel
            {
                Height = 1,
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
        }

        public static Panel CreateVerticalSeparator()
        {
            return new Panel
            {
                Width = 1,
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderTextEdit),
                VerticalAlignment = VerticalAlignment.Stretch
            };
        }
    }
}
