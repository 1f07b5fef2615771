using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map
{
	public static class MapObjectQueryHelper
	{
		/// <summary>
		/// Defined as the negation of the non-intersecting test, so both stay consistent with each
		/// other.
		/// </summary>
		public static string GetSqlWhereIsIntersecting(string mapObjectTable, int index = 0)
		{
			return string.Format(CultureInfo.InvariantCulture, "(NOT {0})", GetSqlWhereIsNotIntersecting(mapObjectTable, index));
		}
		/// <summary>
		/// Two boxes fail to meet only when one lies fully to a side of the other; equal edges
		/// count as touching. The index suffix keeps parameter names unique when several rectangles
		/// are used in one query.
		/// </summary>
		public static string GetSqlWhereIsNotIntersecting(string mapObjectTable, int index = 0)
		{
			// Utilisation des colonnes denormalisées de la map car il semble que SQL n'optimise pas bien la requête en utilisant les colonnes non denormalisées
			return string.Format(CultureInfo.InvariantCulture, "(({0}.Xmax < @Left{1}) OR ({0}.Xmin > @Right{1}) OR ({0}.Ymin > @Top{1}) OR ({0}.Ymax < @Bottom{1}))", mapObjectTable, index);
		}
		/// <summary>
		/// Use the same index as in the WHERE text so the parameter names match.
		/// </summary>
		public static List<SqlParameter> GetRectangleParameters(Rectangle2d rectangle, int index = 0)
		{
			return new List<SqlParameter>
				{
					new SqlParameter("@Bottom" + index, rectangle.Bottom),
					new SqlParameter("@Top" + index, rectangle.Top),
					new SqlParameter("@Left" + index, rectangle.Left),
					new SqlParameter("@Right" + index, rectangle.Right)
				};
		}
	}
}
