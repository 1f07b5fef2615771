using System;
using System.Globalization;
using System.Windows.Data;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Converter
{
	/// <summary>
	/// Convertit un <see cref="PVLineStyle"/> en épaisseur de ligne.
	/// </summary>
	public class PVLineStyleToStrokeThicknessConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Modifie le format des données source avant de les transmettre à la cible, ou de les retourner dans l'autre sens.
		/// </summary>
		/// <param name="value">Les données source lié à l'aspect.</param>
		/// <param name="targetType">Le type du binding cible.</param>
		/// <param name="parameter">Le paramètre à utiliser.</param>
		/// <param name="culture">La culture à utiliser dans le convertisseur.</param>
		/// <returns>L'épaisseur du contour.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Si la valeur est égale à null, on retourne 0.
			if (value == null)
			{
				// A null style gives no stroke at all, whatever the parameter.
				return 0;
			}

			// Récupère le type de contour.
			PVLineStyle pvLineStyle = AspectHelper.ObjectToPVLineStyle(value);

			// Si le contour est en limite double.
			if (pvLineStyle == PVLineStyle.DoubleLimit)
			{
				// Si c'est le contour externe.
				if ((string)parameter == "Outside")
				{
					// Alors on retourne l'épaisseur du contour du premier filet.
					return 6;
				}

				// Sinon
				return 4;
			}

			// Si c'est une limite tiret point.
			if (pvLineStyle == PVLineStyle.DashDot)
			{
				// Si c'est le contour externe.
				if ((string)parameter == "Outside")
				{
					// Alors on retourne l'épaisseur du contour du premier filet.
					return 6;
				}

				// Sinon
				return 2;
			}

			// Si la valeur est nulle et que c'est pour le contour externe.
			if (AspectHelper.PVLineStyleToPattern(pvLineStyle) == string.Empty && (string)parameter == "Outside")
			{
				// A style with an empty pattern counts as a solid line: only the outside stroke is
				// drawn, 2 thick, and the inner one gets 0.
				return 2;
			}

			// Sinon, on retourne l'épaisseur du contour en filet.
			return 0;
		}

		/// <summary>
		/// Modifie le format des données cible avant de les renvoyer à la source, ou de les retourner dans l'autre sens.
		/// </summary>
		/// <param name="value">Les données cible.</param>
		/// <param name="targetType">Le type du binding source.</param>
		/// <param name="parameter">Le paramètre à utiliser.</param>
		/// <param name="culture">La culture à utiliser dans le convertisseur.</param>
		/// <returns>Les données convertie en source format.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only.
			throw new NotImplementedException();
		}

		#endregion
	}
}
