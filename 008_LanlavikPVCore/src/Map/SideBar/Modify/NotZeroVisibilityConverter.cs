using System;
using System.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Modify
{
	/// <summary>
	/// Donne la possibilité de masquer en binding une superficie nulle (centiare).
	/// * Superficie == 0.0: Ne rien afficher
	/// </summary>
	public class NotZeroVisibilityConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Convertisseur de données
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null, an integer, a decimal or a string is hidden too, not only a zero double.
			if (!(value is double))
			{
				return Visibility.Collapsed;
			}

			// Exact comparison, so only an area of exactly 0.0 is hidden; a tiny value such as
			// 0.0001 stays visible.
			if ((Double)value == 0.0)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}

		/// <summary>
		/// Pas nécessaire dans le cadre de cette valeur
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only one-way bindings are supported.
			throw new System.NotSupportedException();
		}
	}
}
