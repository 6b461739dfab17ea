/*
 * Rebuilds the application's native menu so it starts with an About item and a website item,
 * followed by the platform's default items, with library-branded entries dropped and the quit
 * entry renamed. BuildIfNeeded reads the menu attached to the Avalonia application. The private
 * constructor stores the window handler, then BuildComponents wires both click handlers through
 * one shared ProtectedEventsTranslator. Dispose removes those same two handlers through that
 * translator.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.Utils;
using AppUiFramework.Exceptions;
using PlasticGui;

namespace CloudDrive
{
    internal class AppMenu
    {
        /// <summary>
        /// Returns null when the application has no native menu, so callers must check the result
        /// before using it or calling Dispose.
        /// </summary>
        internal static AppMenu BuildIfNeeded(
            Application application,
            IWindowHandler windowHandler)
        {
            NativeMenu appMenu = NativeMenu.GetMenu(application);

            // in some linux versions it is null, so no need to build it
            if (appMenu == null)
                return null;

            return new AppMenu(appMenu, windowHandler);
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mAboutMenuItem, AboutMenuItem_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetClickEvent(
                mWebsiteMenuItem, WebsiteMenuItem_Click, mEventsTranslator);
        }

        void AboutMenuItem_Click(object sender, EventArgs e) {
            // Records a feature-use event first, then opens the About window through the window
            // handler.
            TrackFeatureUseEvent.For(
                PlasticGui.EventTracking.GetEventCloudOrganization.Default(),
                "about");

            mWindowHandler.LaunchAboutWindow();
        }

        void WebsiteMenuItem_Click(object sender, EventArgs e)
        {
            OpenBrowser.TryOpen(UnityUrl.UnityWebsite.DevOps());
        }

        void BuildComponents(NativeMenu appMenu)
        {
            mAboutMenuItem = new NativeMenuItem("About BranoMex");
            EventExceptionsCatcher.SetClickEvent(
                mAboutMenuItem, AboutMenuItem_Click, mEventsTranslator);

            mWebsiteMenuItem = new NativeMenuItem("BranoMex Website...");
            EventExceptionsCatcher.SetClickEvent(
                mWebsiteMenuItem, WebsiteMenuItem_Click, mEventsTranslator);

            // The default items are copied out before Clear, because clearing the collection would
            // lose them; they are added back after the two new items so those come first.
            List<NativeMenuItem> defaultMenuItems = GetDefaultMenuItems(appMenu.Items);
            appMenu.Items.Clear();

            appMenu.Add(mAboutMenuItem);
            appMenu.Add(mWebsiteMenuItem);

            foreach (NativeMenuItem defaultItem in defaultMenuItems)
                appMenu.Add(defaultItem);
        }

        static List<NativeMenuItem> GetDefaultMenuItems(
            IList<NativeMenuItemBase> menuItems)
        {
            List<NativeMenuItem> result = new List<NativeMenuItem>(menuItems.Count);
            foreach (NativeMenuItem item in menuItems)
            {
                // The match is case-sensitive, and any header containing this text is dropped,
                // but for the Quit item, which is renamed below.
                if (item.Header.Contains("Avalonia") && !item.Header.Contains("Quit"))
                    // Item: "About Avalonia" would appear without this test.
                    continue;

                // For example, "About Avalonia" is skipped above, "Quit Avalonia" is kept here
                // with a new header, and any header without either word passes through unchanged.
                if (item.Header.Contains("Quit"))
                {
                    // Item: "Quit Avalonia"
                    item.Header = "Quit BranoMex";
                }

                result.Add(item);
            }

            return result;
        }

        AppMenu(NativeMenu appMenu, IWindowHandler windowHandler)
        {
            mWindowHandler = windowHandler;
            BuildComponents(appMenu);
        }

        NativeMenuItem mWebsiteMenuItem;
        NativeMenuItem mAboutMenuItem;

        /// <summary>
        /// The same instance is passed to SetClickEvent and UnsetClickEvent, so Dispose unhooks
        /// exactly the handlers set in BuildComponents.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        readonly IWindowHandler mWindowHandler;
    }
}
