/*
 * Turns a LookupSheet into a localized string from ApplicationResources, chosen by the sheet's
 * business kind together with the converter parameter. A null value or any other object type gives
 * an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Trace
{
	public class StringTraceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return String.Empty;

			Common.Map.Config.Sheet.LookupSheet sheet = value as Common.Map.Config.Sheet.LookupSheet;
			if (sheet == null)
				return String.Empty;

			// The resource key is a per-kind prefix followed by the parameter; for example, a Plot
			// sheet with parameter Title looks up Core.Parcels.Plot.InputPlotForm.Title.
			string typeEntity = "";
			switch (sheet.SheetBusinessKind.SheetBusinessKindKind)
			{
				case Common.Map.SheetBusinessKindKind.Plot:
					typeEntity = "Core.Parcels.Plot.InputPlotForm.";
					break;
				case Common.Map.SheetBusinessKindKind.Islet:
					typeEntity = "Core.Parcels.Islet.InputIsletForm.";
					break;
				case Common.Map.SheetBusinessKindKind.Cadastral:
					typeEntity = "Core.Parcels.CadastralPlot.InputCadastralPlotForm.";
					break;
				// Sheet kinds other than Plot, Islet and Cadastral return an empty string without
				// any resource lookup.
				default:
					return String.Empty;
			}

			return ApplicationResources.Instance.GetString(typeEntity + ((string)parameter));
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back always yields null instead of throwing.
			return null;
		}
	}
}
