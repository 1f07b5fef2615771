using System;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// Converti un string en un string, pour faire apparaitre Oui/NOn dans la liste
    /// </summary>

    public class StringToStringConverter : System.Windows.Data.IValueConverter
    {

        /// <summary>
        /// Converter of StringToStringConverter.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a string converts to null.
            if (value is string)
            {
                // An empty string stays empty, which leaves the cell blank instead of showing Yes
                // or No.
                if ((string)value == string.Empty)
                    return string.Empty;
                // Only the exact text "IconeAlerte1" shows as Yes; any other non-empty string
                // shows as No.
                return ApplicationResources.Instance.GetString((string)value == "IconeAlerte1" ? "Core.Map.Config.SheetDataSource.InputSheetDataSourceForm.Yes" : "Core.Map.Config.SheetDataSource.InputSheetDataSourceForm.No");
            }
            return null;
        }

        /// <summary>
        /// ConvertBack of StringToStringConverter. NOT USED.
        /// </summary>  
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The column is display only, so converting back is refused.
            throw new NotSupportedException();
        }

    }
}
