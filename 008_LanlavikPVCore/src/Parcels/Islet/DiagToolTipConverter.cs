using System;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Islet
{
	/// <summary>
	/// Convertisseur de valeur pour les tooltip des diagnostic pac
	/// </summary>
	public class DiagToolTipConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value or any type other than Diagnosis gives null, the same as an empty
			// diagnosis.
			var diag = value as Diagnosis;

			// A diagnosis with no items shows no tooltip.
			if (diag == null || diag.Items.Count == 0)
			{
				return null;
			}

			// The tooltip content comes from the converter parameter, not from the diagnosis, so
			// every non-empty diagnosis shows the same text.
			return parameter;
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		/// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The tooltip binding is one-way only, so converting back always throws.
			throw new NotSupportedException();
		}
	}
}
