/*
 * Multi-binding converter that yields true only when the first of two bound booleans is true and
 * the second is false; converting back is not supported.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;


namespace Lanlavik.PV.Core.Map.SideBar.Cut
{
    public class PutAPointValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value count, or a value that is not a boolean, gives false instead of
            // throwing.
            if (values.Length != 2 ||
                !(values[0] is bool) ||
                !(values[1] is bool))
            {
                return false;
            }

            bool ArePathTabElementSelected = (bool) values[0];
            bool ArePathConstraintSelectedBool = (bool) values[1];

            // (true, false) gives true; (true, true) and (false, any) give false.
            return !ArePathConstraintSelectedBool && ArePathTabElementSelected;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
