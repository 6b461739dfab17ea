using System;

using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(CloudDrive.Tests.TestApp))]
// The config folder, the client config and the store folder are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CloudDrive.Tests
{
    /// <summary>
    /// The application of the headless UI tests, with the program's styles.
    /// </summary>
    public class TestApp : Application
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }

        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            Styles.Add(new StyleInclude(new Uri("avares://CloudDrive.Tests/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }
    }
}
