/*
 * Converts a plot kind value into a localized display name for WPF bindings, reading the text from
 * application resources by key, and offers no real conversion back.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels
{
	public class PVPlotKindIdToNameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null and NoPlotKind both display as an empty string; a value of an unrelated boxed
			// type throws InvalidCastException at the cast below.
			if (value == null) return string.Empty;
			if ((PVPlotKinds)value == PVPlotKinds.NoPlotKind) return string.Empty;
			switch ((PVPlotKinds)value) {
				case PVPlotKinds.MainField:
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.MainField");
				case PVPlotKinds.SecondaryField:
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.SecondaryField");
				case PVPlotKinds.NonUndersownPrecedent:
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.PrecedentUndersown");
				// Both precedent kinds use the same resource key, so undersown and non-undersown
				// precedents show the same text.
				case PVPlotKinds.UndersownPrecedent:
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.PrecedentUndersown");
				case PVPlotKinds.Trace:
					return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Trace");
				// Kinds without a case here display as an empty string rather than failing.
				default:
					return string.Empty;
			}
		}

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A two-way binding gets null back from here, so this converter suits display-only bindings.
      return null;
    }
  }
}
