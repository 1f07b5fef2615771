using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Legend
{
    /// <summary>
    /// Permet de préparer la valeur de l'opacité avant l'envoi vers le slider
    /// </summary>
    public class OpacityConverter : IValueConverter
    {
        /// <summary>
        /// Affiche un pourcentage en nombre entier en partant de la valeur d'opacité comprise entre 0 et 1
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null opacity is shown as 0 percent.
            if (value == null)
            {
                return 0;
            }
            // The cast truncates rather than rounds: 0.756 gives 75 and 0.999 gives 99. The value
            // must be a boxed double.
            return (int)((((double)value) * 100));
        }

        /// <summary>
        /// Convertit la valeur d'opacité donnée dans une échelle comprise entre 0 et 1
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }
            // Expects a string in invariant-culture format: "75" gives 0.75 and "12.5" gives
            // 0.125. A null value returns the int 0, not a double.
            return double.Parse(((string)value), CultureInfo.InvariantCulture) / 100;
        }
    }
}
