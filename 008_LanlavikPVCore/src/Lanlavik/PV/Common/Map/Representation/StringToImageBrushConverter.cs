using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>
    /// Converts the resource key of a brush pattern (BrushPattern.ResourceId) into a tiled image brush: the pattern's image
    /// is read from the unlocalized resource assembly, as the map's tool manager loads it; the parameter, when a number, is
    /// the brush's opacity. No key (a plain fill) gives no brush.
    /// </summary>
    public class StringToImageBrushConverter : IValueConverter
    {
        /// <summary>The assembly that holds the patterns' images, beside the application.</summary>
        private const string ResourceAssemblyName = "PV.Res.Unlocalized.dll";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resourceId = value as string;
            if (String.IsNullOrEmpty(resourceId))
                return null;

            Assembly resources = Assembly.LoadFrom(Path.Combine(Lanlavik.Progiciel.Windows.Application.Current.ApplicationPath, ResourceAssemblyName));
            using (Stream stream = resources.GetManifestResourceStream(resourceId))
            {
                if (stream == null)
                    return null;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();

                var brush = new ImageBrush(image)
                {
                    TileMode = TileMode.Tile,
                    Stretch = Stretch.None,
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewport = new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight)
                };
                if (parameter != null)
                    brush.Opacity = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                return brush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
