/*
 * WPF multi-binding converter that turns an image id into a WPF resource. It looks the id up in a
 * Guid-to-Image dictionary and finds the application resource named by that Image's IdResource.
 * Every mismatch returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Lanlavik.PV.Common.UIEntityForm;
using System.Globalization;
using System.Windows;
using Lanlavik.PV.Core.Map.Representation.Point;

namespace Lanlavik.PV.Core.Map.Representation.Point
{
    public class IdToImageSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects exactly [Guid id, Dictionary<Guid, Image>]. Any other count or type gives
            // null.
            if (values.Length != 2) return null;

            Guid imageId;
            if (values[0] is Guid) imageId = (Guid)values[0];
            else return null;

            Dictionary<Guid, Image> dicImages = null; ;
            if (values[1] is Dictionary<Guid, Image>) dicImages = values[1] as Dictionary<Guid, Image>;
            else return null;

            if (!dicImages.ContainsKey(imageId)) return null;

            // FindResource throws when no resource has the key. Catching that returns null, which
            // leaves the target empty.
            try
            {
                var ret = Application.Current.FindResource(dicImages[imageId].IdResource);
                return ret;
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
