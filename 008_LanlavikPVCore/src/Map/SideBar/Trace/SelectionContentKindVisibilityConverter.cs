/*
 * Maps a SelectionContentKind to the Visibility of a trace sidebar control, where the converter
 * parameter names the control being asked about. A null value, a value of another type, or an
 * unknown parameter gives Collapsed.
 */
using System;
using System.Globalization;

using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Trace
{
	public class SelectionContentKindVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || !(value is Common.Map.SelectionContentKind))
				return Visibility.Collapsed;

			Common.Map.SelectionContentKind val = (Common.Map.SelectionContentKind)value;
			// SelectObject is shown for Empty, trace and sheet selections, CreateObjectFromTrace
			// only for NoObjectBehindTrace, and SeparateTrace only for ObjectsWithoutBorders. For
			// example, Empty with SeparateTrace breaks out and returns Collapsed. A null parameter
			// matches no case.
			switch ((string)parameter)
			{
				case "SelectObject":
					if (val == Common.Map.SelectionContentKind.SelectObjectsOfTrace ||
						val == Common.Map.SelectionContentKind.Empty ||
						val == Common.Map.SelectionContentKind.SelectObjectsOfSheet)
						return Visibility.Visible;
					break;
				case "CreateObjectFromTrace":
					if (val == Common.Map.SelectionContentKind.NoObjectBehindTrace)
						return Visibility.Visible;
					break;
				case "SeparateTrace":
					if (val == Common.Map.SelectionContentKind.ObjectsWithoutBorders)
						return Visibility.Visible;
					break;
			}

			return Visibility.Collapsed;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The binding is one-way; converting back is refused.
			throw new System.NotSupportedException();
		}
	}
}
