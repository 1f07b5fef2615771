namespace Lanlavik.PV.Core.Fertilizing.InputFerti.Styles
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;

    #endregion

    /// <summary>
    /// This converter calculates the background of a field according to the list of highlighted fields.
    /// </summary>
    public class FertiBackgroundConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Converts the specified Value.
        /// </summary>
        /// <param name="value">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a List<string>, including null or an unset binding value, yields
            // the white default brush rather than an error.
            if (!(value is List<string>))
                return FertiBrushHelper.DefaultBrush;

            // The converter parameter names the field; a null or non-string parameter is matched
            // as null, so only a null entry in the list would highlight it.
            if ((value as List<string>).Contains(parameter as string))
                return FertiBrushHelper.HighlightBrush;

            return FertiBrushHelper.DefaultBrush;
        }

        /// <summary>
        /// Converts a Value.
        /// </summary>
        /// <param name="value">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Background is display-only, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
