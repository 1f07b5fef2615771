/*
 * Multi-binding converter that turns a pattern Guid and a pattern dictionary into an image brush.
 * values[0] must be the Guid and values[1] a Dictionary<Guid, BrushPattern>, such as
 * BrushPatternModule.DicPatterns. The matching pattern's ResourceId goes to
 * StringToImageBrushConverter. A wrong value count, a wrong type or an unknown key yields a
 * transparent brush instead.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Map.Representation.Surface
{

  public class IdToImageBrushConverter : System.Windows.Data.IMultiValueConverter
  {
    private readonly StringToImageBrushConverter _stringToImageBrushConverter = new StringToImageBrushConverter();

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length != 2)
        return new SolidColorBrush(Colors.Transparent);
      Guid guid;
      if (values[0] is Guid)
        guid = (Guid)values[0];
      else
        return new SolidColorBrush(Colors.Transparent);


      Dictionary<Guid, BrushPattern> dic;

      if (values[1] is Dictionary<Guid, BrushPattern>)
        dic = values[1] as Dictionary<Guid, BrushPattern>;
      else
        return new SolidColorBrush(Colors.Transparent);

      if (!dic.ContainsKey(guid))
        return new SolidColorBrush(Colors.Transparent);

      // Passes 0.5 as the converter parameter, with no target type or culture.
      return _stringToImageBrushConverter.Convert(dic[guid].ResourceId, null, 0.5, null);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      // Conversion runs one way only.
      throw new NotSupportedException();
    }
  }


}
