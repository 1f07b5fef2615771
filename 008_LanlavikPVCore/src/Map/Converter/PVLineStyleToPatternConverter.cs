using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Converter
{
	/// <summary>
	/// Convertit un <see cref="PVLineStyle"/> en motif de ligne.
	/// </summary>
	public class PVLineStyleToPatternConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Modifie le format des données source avant de les transmettre à la cible, ou de les retourner dans l'autre sens.
		/// </summary>
		/// <param name="value">Les données source.</param>
		/// <param name="targetType">Le type du binding cible.</param>
		/// <param name="parameter">Le paramètre à utiliser.</param>
		/// <param name="culture">La culture à utiliser dans le convertisseur.</param>
		/// <returns>Les données converties.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				// A null style gives an empty pattern, so no dash line is drawn.
				return string.Empty;
			}

			// Création de la ligne en fonction de ce qui a été renneigné dans les aspects.
			var pattern = AspectHelper.PVLineStyleToPattern(AspectHelper.ObjectToPVLineStyle(value));
			// Capacity fits exactly 30 copies; for a 4-character pattern that is 120 characters.
			// An empty pattern yields an empty string.
			var patternStringBuilder = new StringBuilder(30 * pattern.Length);
			// The pattern is repeated 30 times so one string covers a full legend line.
			for (int i = 0; i < 30; i++)
			{
				patternStringBuilder.Append(pattern);
			}

			// On retourne la ligne de contour, sous forme de string en prenant en compte les aspects.
			return patternStringBuilder.ToString();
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
			// One-way only: writing back throws.
			throw new NotImplementedException();
		}

		#endregion
	}
}
