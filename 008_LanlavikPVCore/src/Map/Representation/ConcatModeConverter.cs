using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Convertisseur entre <see cref="ConcatMode"/> et un booléen
    /// </summary>
    public class ConcatModeConverter : IValueConverter
    {
        #region Methods
        /// <summary>
        /// Méthode appellé lors de la conversion d'un objet en un autre.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Any mode other than Line, including tab, converts to false; a null value throws on
            // the cast.
            return (ConcatMode)value == ConcatMode.Line;
        }

        /// <summary>
        /// Méthode appellé lors de la conversion inverse d'un objet en un autre.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // False converts back to tab, so only the two modes Line and tab ever come out of this
            // converter.
            return (Boolean)value ? ConcatMode.Line : ConcatMode.tab;
        }

        #endregion
    }
}
