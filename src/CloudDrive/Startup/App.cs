using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

using Codice.Utils;

namespace CloudDrive.Startup
{
    /// <summary>
    /// The application: creates and joins the program's parts. It runs with no visible window
    /// until it is told to shut down.
    /// </summary>
    class App : Application
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            // The text editor of the library's dialogs (new version) needs its own styles.
            Styles.Add(new StyleInclude(new Uri("avares://CloudDrive/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                mConfigFilePath = UserConfigFolder.GetConfigFile(Constants.CLOUD_DRIVE_CONFIG_FILE);
                mConfig = ParseBranoMexConfig.FromFile(mConfigFilePath);
            }

            base.OnFrameworkInitializationCompleted();
        }

        string mConfigFilePath;
        BranoMexConfig mConfig;
    }
}
