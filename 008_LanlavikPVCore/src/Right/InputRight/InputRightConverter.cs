/*
 * Converts a right kind to a boolean for WPF binding and back, so two states stand in for all
 * kinds: None and ClientExecute.
 */
using System;
using System.Windows.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Right.InputRight
{
    public class InputRightConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Unboxing requires a boxed RightKind; a null or other type throws.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only None maps to false; every other right kind maps to true.
            return (RightKind)value != RightKind.None;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The original kind is lost: a non-None kind converted and then converted back becomes
            // ClientExecute.
            return (bool)value ? RightKind.ClientExecute : RightKind.None;
        }
    }
}
