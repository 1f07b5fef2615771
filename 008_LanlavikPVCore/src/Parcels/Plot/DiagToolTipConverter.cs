using System;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Conversion d'un diagnostic en tooltip
    /// </summary>
    public class DiagToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Conversion
        /// </summary>
        /// <param name="value">diagnostic</param>
        /// <param name="targetType">type de la cible</param>
        /// <param name="parameter">parametres</param>
        /// <param name="culture">culture</param>
        /// <returns>tooltip</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a Diagnosis, including null, gives no tooltip rather than an
            // error.
            var diag = value as Diagnosis;
            // A diagnosis with no items also yields null, so the tooltip only appears when there
            // is something to report.
            if (diag == null || diag.Items.Count == 0)
            {
                return null;
            }

            // The tooltip content comes from the converter parameter, not from the diagnosis
            // itself; the diagnosis only decides whether it is shown.
            return parameter;
        }

        /// <summary>
        /// Conversion inverse
        /// </summary>
        /// <param name="value">valeur</param>
        /// <param name="targetType">type de cible</param>
        /// <param name="parameter">parametres</param>
        /// <param name="culture">culture</param>
        /// <returns>le diagnosis</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Il n'est pas possible de faire l'inverse => pas d'implementation
            throw new NotSupportedException();
        }
    }
}
