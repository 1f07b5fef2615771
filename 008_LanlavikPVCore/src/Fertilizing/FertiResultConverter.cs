using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Conversion pour l'affichage des résultats de calcul.
    /// </summary>
    public class FertiResultConverter : IValueConverter
    {
        #region Ferti

        /// <summary>
        /// Permet de convertir une valeur en une valeur en résultat de calcul
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null result is shown as the integer 0, so an empty result reads as zero instead of
            // a blank field.
            if (value == null)
            {
                return 0;
            }
            // Any non-null value is returned unchanged, with no formatting or culture applied.
            return value;
        }

        /// <summary>
        /// Permet de convertir en retour une valeur en résultat de calcul 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // On the way back a null, such as a cleared field, becomes the integer 0, so the
            // source gets 0 instead of null.
            if (value == null)
            {
                return 0;
            }
            return value;
        }

        #endregion
    }
}
