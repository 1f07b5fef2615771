using System;
using System.Windows.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Right.InputRight
{
    public class InputRightConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only None maps to 0; every other right kind maps to 1.
            return (RightKind)value == RightKind.None ? 0 : 1;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any checked box becomes ClientExecute, whatever value the right had before;
            // unchecking always gives None.
            return (bool)value ? RightKind.ClientExecute : RightKind.None;
        }
    }
}
