/*
 * Combines three bound flags into one boolean for a multi-binding: the result is true when edit
 * mode or point adding is on and vertex adding is off. Input with the wrong count or with a
 * non-bool value gives false instead of throwing, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    public class AddABornValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            if (values.Length != 3 || !(values[0] is bool) || !(values[1] is bool) || !(values[2] is bool))
            {
                return false;
            }

            var editMode = (bool)values[0];
            var canAddPoint = (bool)values[1];
            var canAddVertex = (bool)values[2];
            // Example: edit mode false, point true, vertex false gives true; any input with vertex
            // true gives false.
            return (editMode | canAddPoint) && !canAddVertex;
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
