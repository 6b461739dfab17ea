// Stand-in for the maker's AppUiFramework images: the images can't be had, so each one is a blank
// placeholder of its size.
using Avalonia;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public static class PlasticImages
    {
        public enum Name { SmallAllOk }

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
