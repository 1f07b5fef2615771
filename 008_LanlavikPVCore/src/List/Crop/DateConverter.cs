/*
 * DateConverter is a WPF value converter that shows a date as day and month and reads typed
 * day/month text back into a DateTime, using "__/__" as the placeholder for no date. The
 * InputCropModule partial declaration adds no members here.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data.Internal;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropModule : PVModule<global::Lanlavik.PV.Common.List.Crop.Crop, CropView>
    {
    }

    public class DateConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value is turned into text and parsed with the current culture, so DateTime
            // values and date strings both work.
            if (value != null && DateTime.TryParse(value.ToString(), out DateTime theDate))
            {
                return theDate.ToString("dd/MM");
            }
            // Null or unparseable values show the "__/__" placeholder, which ConvertBack maps back
            // to null.
            return "__/__";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.ToString() != "__/__")
            {
                // Input is read as day/month, matching Convert; if parsing fails, UnsetValue is
                // returned so the binding reports a conversion error.
                if (DateTime.TryParseExact(value.ToString(), new[] { "d/M", "d/M/yyyy" }, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime theDate))
                {
                    return theDate;
                }
                return System.Windows.DependencyProperty.UnsetValue;
            }
            // Null input or the untouched placeholder clears the bound value instead of producing
            // a parse error.
            return null;
        }
    }
}
