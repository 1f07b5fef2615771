using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.PV.Core.UI
{
	/// <summary>
	/// Convertisseur pour pouvoir comparer les valuers du scrollBar avec le slider
	/// En fonction du nombre d'item en paramatres, le slider c'est mis à jour pour éviter la comparaison
	/// entre un double et un int ou décimal qui rendrait incompatible la comparaison entre le message de popUp
	/// et le position du slider 
	/// </summary>
	public class ComputeScrollBarOffsetConverter : IValueConverter
	{
		#region Methods (2)

		/// <summary>
		/// Converti un int en pas de défilement, un decimal vers double
		/// </summary>
		/// <param name="value">Valeur à convertir</param>
		/// <param name="targetType">type de l'élément convertie</param>
		/// <param name="parameter">paramètres</param>
		/// <param name="culture">Culture</param>
		/// <returns>Valeur converti</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A positive item count becomes a scroll step of 10 / count in integer division; for
			// example 3 items give 3, and more than 10 items give 0.
			if (value is int)
			{
				if ((int)value > 0)
				{
					return 10 / (int)value;
				}

				// Zero and negative counts are passed through unchanged, which avoids dividing by
				// zero.
				return (int)value;
			}

			if (value is decimal)
			{
				// A decimal is turned into a double so it compares with the slider's double value
				// without a type mismatch.
				return decimal.ToDouble((decimal)value);
			}

			return value;
		}

		/// <summary>
		/// Conversion inverse non supportée
		/// </summary>
		/// <param name="value">Valeur à convertir</param>
		/// <param name="targetType">type de l'élément convertie</param>
		/// <param name="parameter">paramètres</param>
		/// <param name="culture">Culture</param>
		/// <returns>Valeur converti</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion Methods
	}
}
