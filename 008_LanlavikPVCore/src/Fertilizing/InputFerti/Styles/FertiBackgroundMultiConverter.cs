namespace Lanlavik.PV.Core.Fertilizing.InputFerti.Styles
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;
    using Rights;

    #endregion

    /// <summary>
    /// This converter calculates the background of a field according to the list of highlighted fields and its right type.
    /// </summary>
    public class FertiBackgroundMultiConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array or a first value that is not a List<string> falls back to white,
            // whatever the right type is.
            if (values == null || !(values[0] is List<string>))
                return FertiBrushHelper.DefaultBrush;

            // A missing or non-RightType second value is treated as editable (L), so the cell then
            // behaves as in the single-value converter.
            RightType nh4Right = RightType.L;

            if (values[1] is RightType)
                nh4Right = (RightType)values[1];

            // Highlighted and L gives the highlight brush; not highlighted and L gives white; any
            // other right type ends read-only grey, even when the field is highlighted.
            if ((values[0] as List<string>).Contains(parameter as string))
            {
                if (nh4Right == RightType.L)
                    return FertiBrushHelper.HighlightBrush;
            }
            else
            {
                if (nh4Right == RightType.L)
                    return FertiBrushHelper.DefaultBrush;
            }

            return FertiBrushHelper.ReadOnlyBrush;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The converted back values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Background is display-only, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
