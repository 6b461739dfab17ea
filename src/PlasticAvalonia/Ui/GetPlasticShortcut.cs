/*
 * Turns named application actions into Avalonia KeyGesture values that fit the running platform.
 * Most For members pick a localization name for Windows, macOS or, failing both, Linux. They ask
 * PlasticLocalization for that shortcut text and hand it to TryBuildKeyGesture, which parses it
 * and yields null when the text is empty or cannot be parsed. The For methods repeat the lookup
 * and parse on every call, while the zoom, shelves and review properties are built once when the
 * type initializes. View and main-menu shortcuts come from static tables, and the view tables are
 * also split by product flavor.
 */
using System;
using System.Collections.Generic;

using Avalonia.Input;

using Codice.LogWrapper;
using Codice.Utils;
using PlasticGui;

using ViewType = PlasticGui.ViewType;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// Holds no per-instance state: the only field ever reassigned is the lazily created logger,
    /// and every table is assigned once during type initialization. A failure in any static
    /// initializer, such as a duplicate dictionary key or an exception escaping a property
    /// initializer, therefore makes every later use of the class throw TypeInitializationException.
    /// </summary>
    internal static class GetPlasticShortcut
    {
        /// <summary>
        /// Like the other For methods, it reads the platform and the localized text again on each
        /// call and parses them again, so it reflects the current localization. The result is null
        /// when the text is empty or unparsable, so callers must cope with an action that has no
        /// gesture.
        /// </summary>
        internal static KeyGesture ForOpen()
        {
            return TryBuildKeyGesture(GetOpenShortcutString());
        }

        /// <summary>
        /// Reads the ShortcutOpenInNewWindow names, which are separate from the
        /// MainMenuShortcutOpenInNewWindow entry that ForMainMenuAction uses for
        /// MainMenuAction.OpenInNewWindow, so the two routes can yield different gestures.
        /// </summary>
        internal static KeyGesture ForOpenInNewWindow()
        {
            return TryBuildKeyGesture(GetOpenInNewWindowShortcutString());
        }

        internal static KeyGesture ForOpenInExplorer()
        {
            return TryBuildKeyGesture(GetOpenInExplorerShortcutString());
        }

        internal static KeyGesture ForNew()
        {
            return TryBuildKeyGesture(GetNewShortcutString());
        }

        /// <summary>
        /// Reads the ShortcutCopy names, not the MainMenuShortcutCopy entry used for
        /// MainMenuAction.CopyAction, so a context-menu copy gesture and the main-menu one come
        /// from separate localized strings.
        /// </summary>
        internal static KeyGesture ForCopy()
        {
            return TryBuildKeyGesture(GetCopyShortcutString());
        }

        internal static KeyGesture ForNewSyncView()
        {
            return TryBuildKeyGesture(GetNewSyncViewShortcutString());
        }

        internal static KeyGesture ForRename()
        {
            return TryBuildKeyGesture(GetRenameShortcutString());
        }

        internal static KeyGesture ForDelete()
        {
            return TryBuildKeyGesture(GetDeleteShortcutString());
        }

        /// <summary>
        /// Uses the per-platform ShortcutPermissions names, while the main-menu table maps
        /// PermissionsAction to the single MainMenuShortcutPermissions name shared by all
        /// platforms.
        /// </summary>
        internal static KeyGesture ForPermissions()
        {
            return TryBuildKeyGesture(GetPermissionsShortcutString());
        }

        internal static KeyGesture ForExpandAll()
        {
            return TryBuildKeyGesture(GetExpandAllShortcutString());
        }

        internal static KeyGesture ForCollapseAll()
        {
            return TryBuildKeyGesture(GetCollapseAllShortcutString());
        }

        internal static KeyGesture ForMerge()
        {
            return TryBuildKeyGesture(GetMergeShortcutString());
        }

        internal static KeyGesture ForDiff()
        {
            return TryBuildKeyGesture(GetDiffShortcutString());
        }

        internal static KeyGesture ForApplyLabel()
        {
            return TryBuildKeyGesture(GetApplyLabelShortcutString());
        }

        internal static KeyGesture ForSelectAll()
        {
            return TryBuildKeyGesture(GetSelectAllShortcutString());
        }

        /// <summary>
        /// The per-platform Switch names read here are distinct from both the main-menu
        /// MainMenuShortcutSwitch entry and the SwitchView entries used by ForShowView.
        /// </summary>
        internal static KeyGesture ForSwitch()
        {
            return TryBuildKeyGesture(GetSwitchShortcutString());
        }

        internal static KeyGesture ForGoToLine()
        {
            return TryBuildKeyGesture(GetGoToLineShortcutString());
        }

        internal static KeyGesture ForBranch()
        {
            return TryBuildKeyGesture(GetBranchShortcutString());
        }

        internal static KeyGesture ForFind()
        {
            return TryBuildKeyGesture(GetFindShortcutString());
        }

        internal static KeyGesture ForReplace()
        {
            return TryBuildKeyGesture(GetReplaceShortcutString());
        }

        internal static KeyGesture ForLabel()
        {
            return TryBuildKeyGesture(GetLabelShortcutString());
        }

        /// <summary>
        /// Its string getter is internal, unlike the other per-action getters, so the raw Save text
        /// can also be read without going through the parser.
        /// </summary>
        internal static KeyGesture ForSave()
        {
            return TryBuildKeyGesture(GetSaveShortcutString());
        }

        /// <summary>
        /// Builds from the ShortcutAnnotate names, whereas ForShowView with ViewType.AnnotateView
        /// reads the separate ShortcutAnnotateView names.
        /// </summary>
        internal static KeyGesture ForAnnotate()
        {
            return TryBuildKeyGesture(GetAnnotateShortcutString());
        }

        /// <summary>
        /// Builds from the ShortcutHistory names; ForShowView with ViewType.HistoryView reads
        /// ShortcutHistoryView instead, and the main menu uses MainMenuShortcutHistory.
        /// </summary>
        internal static KeyGesture ForHistory()
        {
            return TryBuildKeyGesture(GetHistoryShortcutString());
        }

        public static KeyGesture ForCheckin()
        {
            return TryBuildKeyGesture(GetCheckinShortcutString());
        }

        public static KeyGesture ForCheckout()
        {
            return TryBuildKeyGesture(GetCheckoutShortcutString());
        }

        /// <summary>
        /// Reads the ShortcutUndo names; the main-menu table gives UndoCheckoutAction the
        /// MainMenuShortcutUndo name, which is a different entry.
        /// </summary>
        public static KeyGesture ForUndo()
        {
            return TryBuildKeyGesture(GetUndoShortcutString());
        }

        internal static KeyGesture ForRedo()
        {
            return TryBuildKeyGesture(GetRedoShortcutString());
        }

        public static KeyGesture ForCut()
        {
            return TryBuildKeyGesture(GetCutShortcutString());
        }

        public static KeyGesture ForPaste()
        {
            return TryBuildKeyGesture(GetPasteShortcutString());
        }

        public static KeyGesture ForBinType()
        {
            return TryBuildKeyGesture(GetBinTypeShortcutString());
        }

        public static KeyGesture ForTxtType()
        {
            return TryBuildKeyGesture(GetTxtTypeShortcutString());
        }

        public static KeyGesture ForNewFile()
        {
            return TryBuildKeyGesture(GetNewFileShortcutString());
        }

        public static KeyGesture ForNewDirectory()
        {
            return TryBuildKeyGesture(GetNewDirectoryShortcutString());
        }

        /// <summary>
        /// Reads per-platform Add names; the main-menu AddAction and AddRecursiveAction entries use
        /// the platform-neutral MainMenuShortcutAdd and MainMenuShortcutAddRecursive names.
        /// </summary>
        public static KeyGesture ForAdd()
        {
            return TryBuildKeyGesture(GetAddShortcutString());
        }

        public static KeyGesture ForAddRecursive()
        {
            return TryBuildKeyGesture(GetAddRecursiveShortcutString());
        }

        public static KeyGesture ForSearch()
        {
            return TryBuildKeyGesture(GetSearchShortcutString());
        }

        public static KeyGesture ForFindInFiles()
        {
            return TryBuildKeyGesture(GetFindInFilesShortcutString());
        }

        /// <summary>
        /// Uses the same three Refresh names as the Refresh entry of the main-menu table, but it
        /// checks the platform again on each call instead of fixing the choice when that table is
        /// built.
        /// </summary>
        public static KeyGesture ForRefresh()
        {
            return TryBuildKeyGesture(GetRefreshShortcutString());
        }

        /// <summary>
        /// The localization names behind the four move methods are the ShortcutMoveUp, MoveDown,
        /// MoveTop and MoveBottom families, without Branch in them.
        /// </summary>
        internal static KeyGesture ForMoveBranchUp()
        {
            return TryBuildKeyGesture(GetMoveBranchUpShortcutString());
        }

        internal static KeyGesture ForMoveBranchDown()
        {
            return TryBuildKeyGesture(GetMoveBranchDownShortcutString());
        }

        internal static KeyGesture ForMoveBranchTop()
        {
            return TryBuildKeyGesture(GetMoveBranchTopShortcutString());
        }

        internal static KeyGesture ForMoveBranchBottom()
        {
            return TryBuildKeyGesture(GetMoveBranchBottomShortcutString());
        }

        internal static KeyGesture ForClearBranchLayout()
        {
            return TryBuildKeyGesture(GetClearBranchLayoutShortcutString());
        }

        /// <summary>
        /// Only two variants exist here: macOS has its own name and every other platform shares
        /// one.
        /// </summary>
        internal static KeyGesture ForHideUnhide()
        {
            return TryBuildKeyGesture(GetHideUnhideShortcutString());
        }

        /// <summary>
        /// Picks one of six tables by platform and by flavor, then maps the view type to a
        /// localization name. Example: on Windows with a flavor whose IsPlastic() is false,
        /// ViewType.HistoryView is absent from mGluonViewTypeShortcutsWindows, so the lookup fails
        /// and null is returned before any text is read. ViewType.CodeReviews in the same case
        /// reads ShortcutCodeReviewsWin and parses it.
        /// </summary>
        public static KeyGesture ForShowView(ViewType viewType, PlasticFlavor flavor)
        {
            // A view missing from the chosen table returns the same null as text that fails to
            // parse, so callers cannot tell an unmapped view from a bad shortcut string.
            if (!GetShowViewShortcutsDictionary(flavor).TryGetValue(viewType, out var shortcut))
            {
                return null;
            }

            // The tables store localization names rather than strings, so the text is read at call
            // time, not when the table was built.
            return TryBuildKeyGesture(PlasticLocalization.GetString(shortcut));
        }

        /// <summary>
        /// Main-menu actions use one table, built once. Most entries have one localization name for
        /// every platform; Refresh is picked per platform when the table is built. An action
        /// missing from the table returns null.
        /// </summary>
        public static KeyGesture ForMainMenuAction(MainMenuAction action)
        {
            // A failed lookup returns null without logging; only parse exceptions inside
            // TryBuildKeyGesture reach the log. Example: MainMenuAction.Refresh on macOS finds
            // ShortcutRefreshMac, whose text is then parsed.
            if (!mMainMenuActionShortcuts.TryGetValue(action, out var shortcut))
            {
                return null;
            }

            return TryBuildKeyGesture(PlasticLocalization.GetString(shortcut));
        }

        /// <summary>
        /// macOS reads AppMacShortcutPreferences; Windows and Linux share AppShortcutPreferences.
        /// </summary>
        public static KeyGesture ForAppMenuPreferences()
        {
            return TryBuildKeyGesture(GetAppMenuShortcutString());
        }

        /// <summary>
        /// Unlike the For methods, these properties are evaluated once, in textual order, during
        /// type initialization. The platform and localized text at that moment stay fixed for the
        /// process, and every get returns that same gesture object, or null if parsing failed then.
        /// </summary>
        public static KeyGesture ForZoomIn { get; } = TryBuildKeyGesture(GetZoomInShortcutString());
        /// <summary>
        /// The keypad variant is a separate gesture from its own NumPad localization name;
        /// ForZoomIn does not include it.
        /// </summary>
        public static KeyGesture ForZoomInNumPad { get; } = TryBuildKeyGesture(GetZoomInNumPadShortcutString());
        public static KeyGesture ForZoomOut { get; } = TryBuildKeyGesture(GetZoomOutShortcutString());
        public static KeyGesture ForZoomReset { get; } = TryBuildKeyGesture(GetZoomResetShortcutString());
        public static KeyGesture ForZoomResetNumPad { get; } = TryBuildKeyGesture(GetZoomResetNumPadShortcutString());
        /// <summary>
        /// As with the zoom properties, only macOS has its own name; Windows and Linux share
        /// ShortcutToggleShelvesView.
        /// </summary>
        public static KeyGesture ForToggleShelvesView { get; } = TryBuildKeyGesture(GetToggleShelvesViewShortcutString());
        /// <summary>
        /// Cached like the zoom gestures but chosen three ways, through the same Windows, macOS,
        /// Linux order as the For methods.
        /// </summary>
        public static KeyGesture ForReviewConversation { get; } = TryBuildKeyGesture(GetReviewConversationShortcutString());
        /// <summary>
        /// These initializers run before the static fields declared further down, so one that
        /// called ForShowView or ForMainMenuAction would find those tables still null and would
        /// fail type initialization.
        /// </summary>
        public static KeyGesture ForReviewChanges { get; } = TryBuildKeyGesture(GetReviewChangesShortcutString());

        /// <summary>
        /// The single parse step behind every member here. It turns shortcut text into a gesture or
        /// null, so every failure ends in null rather than an exception reaching the caller.
        /// Because it is internal, it also accepts text that comes from outside this class.
        /// </summary>
        internal static KeyGesture TryBuildKeyGesture(string shortcut)
        {
            // Null or empty text returns null without parsing or logging, so an action with no
            // shortcut text is silent; only non-empty text reaches the parser.
            if (string.IsNullOrEmpty(shortcut))
                return null;

            // KeyGesture.Parse throws when the text does not name a key or modifier it knows.
            // Catching every exception keeps one bad string from propagating to the caller, and
            // during type initialization from failing the whole class.
            try
            {
                return KeyGesture.Parse(shortcut);
            }
            catch (Exception e)
            {
                // The failing text and the exception go to the log, and the result is the same
                // null as for empty text.
                LogException(shortcut, e);
                return null;
            }
        }

        /// <summary>
        /// The same three-way choice as the private getters below, but internal, so the raw
        /// localized Save text is available without parsing.
        /// </summary>
        internal static string GetSaveShortcutString()
        {
            // Windows is tested first, then macOS; any platform that is neither, not only Linux,
            // receives the Linux name.
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSaveWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSaveMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSaveLinux);
        }

        /// <summary>
        /// Each private getter below follows the Save pattern and serves exactly one For member or
        /// cached property. A new action therefore needs its localization names plus a matching
        /// getter and For member.
        /// </summary>
        static string GetOpenShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenLinux);
        }

        static string GetOpenInNewWindowShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInNewWindowWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInNewWindowMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInNewWindowLinux);
        }

        static string GetOpenInExplorerShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInExplorerWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInExplorerMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutOpenInExplorerLinux);
        }

        static string GetNewShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewLinux);
        }

        static string GetCopyShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCopyWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCopyMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCopyLinux);
        }

        static string GetNewSyncViewShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewSyncViewWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewSyncViewMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewSyncViewLinux);
        }

        static string GetRenameShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRenameWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRenameMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRenameLinux);
        }

        static string GetDeleteShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDeleteWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDeleteMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDeleteLinux);
        }

        static string GetPermissionsShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPermissionsWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPermissionsMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPermissionsLinux);
        }

        static string GetExpandAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutExpandAllWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutExpandAllMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutExpandAllLinux);
        }

        static string GetCollapseAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCollapseAllWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCollapseAllMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCollapseAllLinux);
        }

        static string GetMergeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMergeWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMergeMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMergeLinux);
        }

        static string GetDiffShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDiffWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDiffMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutDiffLinux);
        }

        static string GetApplyLabelShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutApplyLabelWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutApplyLabelMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutApplyLabelLinux);
        }

        static string GetSelectAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSelectAllWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSelectAllMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSelectAllLinux);
        }

        static string GetSwitchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSwitchWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSwitchMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSwitchLinux);
        }

        static string GetGoToLineShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutGoToLineWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutGoToLineMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutGoToLineLinux);
        }

        static string GetBranchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBranchWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBranchMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBranchLinux);
        }

        static string GetFindShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindLinux);
        }

        static string GetReplaceShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReplaceWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReplaceMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReplaceLinux);
        }

        static string GetLabelShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutLabelWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutLabelMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutLabelLinux);
        }

        static string GetAnnotateShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAnnotateWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAnnotateMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAnnotateLinux);
        }

        static string GetHistoryShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutHistoryWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutHistoryMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutHistoryLinux);
        }

        static string GetCheckinShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckinWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckinMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckinLinux);
        }

        static string GetCheckoutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckoutWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckoutMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCheckoutLinux);
        }

        static string GetUndoShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutUndoWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutUndoMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutUndoLinux);
        }

        static string GetRedoShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRedoWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRedoMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRedoLinux);
        }

        static string GetCutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCutWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCutMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutCutLinux);
        }

        static string GetPasteShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPasteWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPasteMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutPasteLinux);
        }

        static string GetBinTypeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBinTypeWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBinTypeMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutBinTypeLinux);
        }

        static string GetTxtTypeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutTxtTypeWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutTxtTypeMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutTxtTypeLinux);
        }

        static string GetNewFileShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewFileWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewFileMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewFileLinux);
        }

        static string GetNewDirectoryShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewDirectoryWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewDirectoryMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutNewDirectoryLinux);
        }

        static string GetAddShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddLinux);
        }

        static string GetAddRecursiveShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddRecursiveWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddRecursiveMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutAddRecursiveLinux);
        }

        static string GetSearchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSearchWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSearchMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutSearchLinux);
        }

        static string GetFindInFilesShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindInFilesWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindInFilesMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutFindInFilesLinux);
        }

        static string GetRefreshShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRefreshWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRefreshMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutRefreshLinux);
        }

        /// <summary>
        /// Reads the ShortcutMoveUp names for ForMoveBranchUp; the three getters after it use
        /// MoveDown, MoveTop and MoveBottom in the same way.
        /// </summary>
        static string GetMoveBranchUpShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveUpWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveUpMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveUpLinux);
        }

        static string GetMoveBranchDownShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveDownWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveDownMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveDownLinux);
        }

        static string GetMoveBranchTopShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveTopWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveTopMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveTopLinux);
        }

        static string GetMoveBranchBottomShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveBottomWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveBottomMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutMoveBottomLinux);
        }

        static string GetClearBranchLayoutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutClearBranchLayoutWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutClearBranchLayoutMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutClearBranchLayoutLinux);
        }

        /// <summary>
        /// Two variants only: macOS, or otherwise a name shared by Windows and Linux. These names
        /// use an App or AppMac prefix rather than the Win, Mac or Linux suffix used elsewhere.
        /// </summary>
        static string GetAppMenuShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AppMacShortcutPreferences);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AppShortcutPreferences);
        }

        /// <summary>
        /// The zoom, shelves-toggle and hide getters put Mac at the front of the macOS name and
        /// give Windows and Linux one shared name.
        /// </summary>
        static string GetZoomInShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutZoomIn);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutZoomIn);
        }

        static string GetZoomInNumPadShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutZoomInNumPad);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutZoomInNumPad);
        }

        static string GetZoomOutShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutZoomOut);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutZoomOut);
        }

        static string GetZoomResetShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutZoomReset);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutZoomReset);
        }

        static string GetZoomResetNumPadShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutZoomResetNumPad);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutZoomResetNumPad);
        }

        static string GetToggleShelvesViewShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutToggleShelvesView);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutToggleShelvesView);
        }

        /// <summary>
        /// Three-way, unlike the other getters that feed cached properties, so the review gestures
        /// can differ between Windows and Linux.
        /// </summary>
        static string GetReviewConversationShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewConversationWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewConversationMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewConversationLinux);
        }

        static string GetReviewChangesShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewChangesWin);
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewChangesMac);
            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutReviewChangesLinux);
        }

        /// <summary>
        /// Serves ForHideUnhide; macOS reads MacShortcutHideUnHide and every other platform reads
        /// ShortcutHideUnHide.
        /// </summary>
        static string GetHideUnhideShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MacShortcutHideUnHide);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ShortcutHideUnHide);
        }

        /// <summary>
        /// Returns one of six fixed tables, chosen first by platform and then by flavor. It never
        /// builds a table, so every call hands out the same shared dictionary instances, which
        /// callers must only read.
        /// </summary>
        static Dictionary<ViewType, PlasticLocalization.Name> GetShowViewShortcutsDictionary(PlasticFlavor flavor)
        {
            if (PlatformIdentifier.IsWindows())
            {
                // Any flavor whose IsPlastic() is false gets the Gluon table, which lists six
                // views instead of eleven, so several view types have no shortcut there.
                return flavor.IsPlastic()
                    ? mPlasticViewTypeShortcutsWindows
                    : mGluonViewTypeShortcutsWindows;
            }

            if (PlatformIdentifier.IsMac())
            {
                return flavor.IsPlastic()
                    ? mPlasticViewTypeShortcutsMacOS
                    : mGluonViewTypeShortcutsMacOS;
            }

            // Any platform that is neither Windows nor macOS uses the Linux tables.
            return flavor.IsPlastic()
                ? mPlasticViewTypeShortcutsLinux
                : mGluonViewTypeShortcutsLinux;
        }

        /// <summary>
        /// Creates the logger on the first failure rather than at type initialization. Since mLog
        /// has no initializer, a logger created while the cached properties above are being
        /// initialized is not overwritten afterwards.
        /// </summary>
        static void LogException(string shortcut, Exception ex)
        {
            if (mLog == null)
                mLog = LogManager.GetLogger("GetPlasticShortcut");

            // The error line holds the offending shortcut text in the first placeholder and the
            // exception message in the parentheses.
            mLog.ErrorFormat("Unrecognized shortcut {0} ({1})", shortcut, ex.Message);
            // The stack trace is written separately at debug level, apart from the error line.
            mLog.Debug(ex.StackTrace);
        }

        /// <summary>
        /// Null until the first parse failure, when LogException assigns it; it is then reused for
        /// later failures.
        /// </summary>
        private static ILog mLog;

        /// <summary>
        /// Most names here are platform-neutral MainMenuShortcut entries that differ from the names
        /// the per-action For methods read. The collection initializer calls Add, so a repeated key
        /// throws during type initialization. UpdateAction, FindMergesAction, MendAction and the
        /// two preference actions have no other route to a gesture in this class.
        /// </summary>
        private static readonly Dictionary<MainMenuAction, PlasticLocalization.Name>
            mMainMenuActionShortcuts = new() {
                {MainMenuAction.Refresh, PlatformIdentifier.IsWindows() ? PlasticLocalization.Name.ShortcutRefreshWin :
                    PlatformIdentifier.IsMac() ? PlasticLocalization.Name.ShortcutRefreshMac : PlasticLocalization.Name.ShortcutRefreshLinux},
                {MainMenuAction.NewAction, PlasticLocalization.Name.MainMenuShortcutNew},
                {MainMenuAction.OpenAction, PlasticLocalization.Name.MainMenuShortcutOpen},
                {MainMenuAction.OpenInNewWindow, PlasticLocalization.Name.MainMenuShortcutOpenInNewWindow},
                {MainMenuAction.SwitchAction, PlasticLocalization.Name.MainMenuShortcutSwitch},
                {MainMenuAction.CheckinAction, PlasticLocalization.Name.MainMenuShortcutCheckin},
                {MainMenuAction.CheckoutAction, PlasticLocalization.Name.MainMenuShortcutCheckout},
                {MainMenuAction.UndoCheckoutAction, PlasticLocalization.Name.MainMenuShortcutUndo},
                {MainMenuAction.UpdateAction, PlasticLocalization.Name.MainMenuShortcutUpdate},
                {MainMenuAction.HistoryAction, PlasticLocalization.Name.MainMenuShortcutHistory},
                {MainMenuAction.FindMergesAction, PlasticLocalization.Name.MainMenuShortcutFindMerges},
                {MainMenuAction.AddAction, PlasticLocalization.Name.MainMenuShortcutAdd},
                {MainMenuAction.AddRecursiveAction, PlasticLocalization.Name.MainMenuShortcutAddRecursive},
                {MainMenuAction.CopyAction, PlasticLocalization.Name.MainMenuShortcutCopy},
                {MainMenuAction.PermissionsAction, PlasticLocalization.Name.MainMenuShortcutPermissions},
                {MainMenuAction.MendAction, PlasticLocalization.Name.MainMenuShortcutIntegrateMend},
                {MainMenuAction.PreferencesGlobalAction,PlasticLocalization.Name.MainMenuShortcutGlobalPreferences},
                {MainMenuAction.PreferencesProjectAction, PlasticLocalization.Name.MainMenuShortcutRepoPreferences},
                {MainMenuAction.FindInFilesAction, PlasticLocalization.Name.MainMenuShortcutFindInFiles},
            };

        /// <summary>
        /// Eleven view types for the Plastic flavor on Windows. The macOS and Linux tables below
        /// hold the same keys, so a view added to one table gets a shortcut on other platforms only
        /// if it is added to those tables as well.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mPlasticViewTypeShortcutsWindows = new () {
            {ViewType.PendingChangesView, PlasticLocalization.Name.ShortcutPendingChangesWin},
            {ViewType.IncomingChangesView, PlasticLocalization.Name.ShortcutIncomingChangesWin},
            {ViewType.BranchExplorerView, PlasticLocalization.Name.ShortcutBranchExplorerWin},
            {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutWorkspaceExplorerWin},
            {ViewType.HistoryView, PlasticLocalization.Name.ShortcutHistoryViewWin},
            {ViewType.AnnotateView, PlasticLocalization.Name.ShortcutAnnotateViewWin},
            {ViewType.MergeView, PlasticLocalization.Name.ShortcutMergeViewWin},
            {ViewType.DiffView, PlasticLocalization.Name.ShortcutDiffViewWin},
            {ViewType.ShelvesView, PlasticLocalization.Name.ShortcutShelvesWin},
            {ViewType.SwitchView, PlasticLocalization.Name.ShortcutSwitchViewWin},
            {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutMergeFromTaskWin}
        };

        /// <summary>
        /// Six entries for the other flavor. Views such as PendingChangesView or HistoryView are
        /// absent, so ForShowView returns null for them. WorkspaceExplorer, SwitchView and
        /// MergeFromTaskView appear in both flavors but map to different names here.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mGluonViewTypeShortcutsWindows = new () {
            {ViewType.CodeReviews, PlasticLocalization.Name.ShortcutCodeReviewsWin},
            {ViewType.SbomView, PlasticLocalization.Name.ShortcutSbomWin},
            {ViewType.PullRequests, PlasticLocalization.Name.ShortcutPullRequestsWin},
            {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutLocksChangesListWin},
            {ViewType.SwitchView, PlasticLocalization.Name.ShortcutLocksWin},
            {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutItemsForMergeWin}
        };

        /// <summary>
        /// The same eleven keys as the Plastic Windows table, mapped to the Mac names.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name>
            mPlasticViewTypeShortcutsMacOS = new() {
                {ViewType.PendingChangesView, PlasticLocalization.Name.ShortcutPendingChangesMac},
                {ViewType.IncomingChangesView, PlasticLocalization.Name.ShortcutIncomingChangesMac},
                {ViewType.BranchExplorerView, PlasticLocalization.Name.ShortcutBranchExplorerMac},
                {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutWorkspaceExplorerMac},
                {ViewType.HistoryView, PlasticLocalization.Name.ShortcutHistoryViewMac},
                {ViewType.AnnotateView, PlasticLocalization.Name.ShortcutAnnotateViewMac},
                {ViewType.MergeView, PlasticLocalization.Name.ShortcutMergeViewMac},
                {ViewType.DiffView, PlasticLocalization.Name.ShortcutDiffViewMac},
                {ViewType.ShelvesView, PlasticLocalization.Name.ShortcutShelvesMac},
                {ViewType.SwitchView, PlasticLocalization.Name.ShortcutSwitchViewMac},
                {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutMergeFromTaskMac}
            };

        /// <summary>
        /// The same six keys as the other-flavor Windows table, mapped to the Mac names.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name>
            mGluonViewTypeShortcutsMacOS = new() {
                {ViewType.CodeReviews, PlasticLocalization.Name.ShortcutCodeReviewsMac},
                {ViewType.SbomView, PlasticLocalization.Name.ShortcutSbomMac},
                {ViewType.PullRequests, PlasticLocalization.Name.ShortcutPullRequestsMac},
                {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutLocksChangesListMac},
                {ViewType.SwitchView, PlasticLocalization.Name.ShortcutLocksMac},
                {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutItemsForMergeMac}
            };

        /// <summary>
        /// The same eleven keys with Linux names; GetShowViewShortcutsDictionary also returns this
        /// table on any platform that is neither Windows nor macOS.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name>
            mPlasticViewTypeShortcutsLinux = new () {
                {ViewType.PendingChangesView, PlasticLocalization.Name.ShortcutPendingChangesLinux},
                {ViewType.IncomingChangesView, PlasticLocalization.Name.ShortcutIncomingChangesLinux},
                {ViewType.BranchExplorerView, PlasticLocalization.Name.ShortcutBranchExplorerLinux},
                {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutWorkspaceExplorerLinux},
                {ViewType.HistoryView, PlasticLocalization.Name.ShortcutHistoryViewLinux},
                {ViewType.AnnotateView, PlasticLocalization.Name.ShortcutAnnotateViewLinux},
                {ViewType.MergeView, PlasticLocalization.Name.ShortcutMergeViewLinux},
                {ViewType.DiffView, PlasticLocalization.Name.ShortcutDiffViewLinux},
                {ViewType.ShelvesView, PlasticLocalization.Name.ShortcutShelvesLinux},
                {ViewType.SwitchView, PlasticLocalization.Name.ShortcutSwitchViewLinux},
                {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutMergeFromTaskLinux},
            };

        /// <summary>
        /// The same six keys with Linux names, which is also the fallback table for the non-Plastic
        /// flavor on platforms that are neither Windows nor macOS.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name>
            mGluonViewTypeShortcutsLinux = new() {
                {ViewType.CodeReviews, PlasticLocalization.Name.ShortcutCodeReviewsLinux},
                {ViewType.SbomView, PlasticLocalization.Name.ShortcutSbomLinux},
                {ViewType.PullRequests, PlasticLocalization.Name.ShortcutPullRequestsLinux},
                {ViewType.WorkspaceExplorer, PlasticLocalization.Name.ShortcutLocksChangesListLinux},
                {ViewType.SwitchView, PlasticLocalization.Name.ShortcutLocksLinux},
                {ViewType.MergeFromTaskView, PlasticLocalization.Name.ShortcutItemsForMergeLinux},
            };
    }
}
