// Stand-in for the maker's AppUiFramework images: the images can't be had, so each one is a blank
// placeholder of its size.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public static class PlasticImages
    {
        public enum Name
        {
            SmallAllOk,
            Refresh,
            BranchBlack,
            MoreAction,
            EmptyTransparent16,
            PlasticLogo,
            SecurityUser,
            SecurityGroup,
            ProviderGenericLogin,
            ProviderUnityLogin,
            ProviderGoogleLogin,
            ProviderEmailLogin,
            Folder,
            UnityLogo,
            AnimatedCloudIcon,
            IcoInfo,
            IcoError,
            IcoEmptyStateSyncIssues,
            WhiteHelp,
            CloudDriveLogo,
            Delete,
            Calendar,
            TitleMenu,
            ButtonOk,
            ButtonCancel,
            Branch,
            Changeset,
            CodeReviewPending,
            CodeReviewReviewed,
            CodeReviewReworkRequired
        }

        public static WindowIcon GetApplicationWindowIcon()
        {
            return new WindowIcon(new WriteableBitmap(
                new PixelSize(16, 16), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul));
        }

        public static WindowIcon GetCloudDriveWindowIcon()
        {
            return GetApplicationWindowIcon();
        }

        /// <summary>
        /// A flat square, so the tray shows where the icon is: dark while syncing, light while
        /// paused, blue when an upgrade is available.
        /// </summary>
        public static WindowIcon GetCloudDriveTrayWindowIcon(bool isUpgradeAvailable, bool isSyncing)
        {
            uint color = isUpgradeAvailable ? 0xFF0067C0 : isSyncing ? 0xFF404040 : 0xFFB0B0B0;

            WriteableBitmap bitmap = new WriteableBitmap(
                new PixelSize(32, 32), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);

            using (ILockedFramebuffer buffer = bitmap.Lock())
            {
                int[] pixels = new int[32 * 32];
                System.Array.Fill(pixels, unchecked((int)color));
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, buffer.Address, pixels.Length);
            }

            return new WindowIcon(bitmap);
        }

        public static IImage GetDirectoryIcon()
        {
            return GetImage(Name.Folder);
        }

        public static IImage GetFileIcon(string path)
        {
            return GetImage(Name.EmptyTransparent16);
        }

        public static IImage GetUnityVCSLogo()
        {
            return GetImage(Name.PlasticLogo);
        }

        public static IImage GetImage(Name name)
        {
            return GetImage(name, ThemeBrushes.Name.Normal);
        }

        /// <summary>
        /// The image with the mark of the current object at its bottom right; a blank image has
        /// nothing to mark.
        /// </summary>
        public static IImage GetCurrentBottomRightIcon(IImage image)
        {
            return image;
        }

        /// <summary>
        /// A blank image; the tint has nothing to colour.
        /// </summary>
        public static IImage GetImage(Name name, ThemeBrushes.Name tint)
        {
            return new DrawingImage(new GeometryDrawing
            {
                Geometry = new RectangleGeometry(new Rect(0, 0, 16, 16)),
                Brush = Brushes.Transparent
            });
        }
    }
}
