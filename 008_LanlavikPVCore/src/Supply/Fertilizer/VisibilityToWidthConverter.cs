using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Converter pour la largeur d'un composant en fonction de son <see cref="Visibility"/>
    /// </summary>
    public class VisibilityToWidthConverter : IValueConverter
    {
        /// <summary>
        /// Conversion de la <see cref="Visibility"/> en une valeur de largeur
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be "visibleWidth|collapsedWidth", for example "120|0". A null
            // parameter throws here, and a missing second part throws only when the value is
            // Collapsed.
            string[] ListeParamettres = parameter.ToString().Split('|');
            // The visible width is parsed with the current culture, so a value that is not an
            // integer throws a FormatException.
            int width = int.Parse(ListeParamettres[0], CultureInfo.CurrentCulture);
            // Only Collapsed switches to the second width, so Hidden keeps the visible width. A
            // value that is not a Visibility throws on the cast.
            if ((Visibility)value == Visibility.Collapsed)
            {
                width = int.Parse(ListeParamettres[1], CultureInfo.CurrentCulture);
            }
            return width;
        }

        /// <summary>
        /// The binding is one-way only, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
