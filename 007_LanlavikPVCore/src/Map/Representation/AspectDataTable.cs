using System;
using System.Data;
using System.Drawing;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using ColorConverter = Lanlavik.PV.Common.ColorConverter;

namespace Lanlavik.PV.Core.Map.Representation
{
	/// <summary>
	/// Encapsulate data tables used for aspects
	/// </summary>
	public static class AspectDataTable
	{
		#region Aspect

		/// <summary>
		/// Create a data table for aspect
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreateAspect()
		{
			// The table is disposed and the exception rethrown, so a failure while building the
			// schema never leaks a half-built table. The caller owns the returned table.
			DataTable tbl = new DataTable();
			try
			{
				// The invariant culture keeps sorting, filtering and string conversion independent
				// of the machine's culture settings.
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				// Column names and types must match what the bulk save expects, so rename or
				// retype them only together with that target.
				tbl.Columns.Add("Id", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert an aspect into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The aspect to insert</param>
		public static void InsertAspect(DataTable tbl, int domainId, Aspect aspect)
		{
			// The row takes the table's schema, so every column name set here must exist in the
			// table from CreateAspect.
			DataRow dr = tbl.NewRow();
			dr["DomainId"] = domainId;
			dr["Id"] = aspect.Id;
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Point

		/// <summary>
		/// Create a data table for point aspect
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreatePointAspect()
		{
			// Same ownership rule as CreateAspect: the table is disposed if schema setup throws,
			// and returned to the caller otherwise.
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("PointAspectId", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				tbl.Columns.Add("ImageId", typeof(Guid));
				tbl.Columns.Add("Color", typeof(int));
				tbl.Columns.Add("Size", typeof(double));
				tbl.Columns.Add("DisplayMode", typeof(int));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a point aspect into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The point aspect to insert</param>
		public static void InsertPointAspect(DataTable tbl, int domainId, AspectPoint aspect)
		{
			DataRow dr = tbl.NewRow();
			dr["PointAspectId"] = aspect.Id;
			dr["DomainId"] = domainId;
			// Optional values pass through GetDataTableParameter before they are stored in the
			// row, unlike the plain Id and DomainId.
			dr["ImageId"] = SqlQueryService.GetDataTableParameter(aspect.ImageId);
			// Colors are stored as int columns, so each Color goes through
			// ColorConverter.FromColor first.
			dr["Color"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(aspect.Color));
			dr["Size"] = SqlQueryService.GetDataTableParameter(aspect.Size);
			dr["DisplayMode"] = SqlQueryService.GetDataTableParameter(aspect.DisplayMode);
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Line

		/// <summary>
		/// Create a data table for line aspect
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreateLineAspect()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("LineAspectId", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				tbl.Columns.Add("PenStyleId", typeof(int));
				tbl.Columns.Add("InsideColor", typeof(int));
				tbl.Columns.Add("InsideWidth", typeof(double));
				tbl.Columns.Add("OutsideColor", typeof(int));
				tbl.Columns.Add("OutSideWidth", typeof(double));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a line aspect into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The line aspect to insert</param>
		public static void InsertLineAspect(DataTable tbl, int domainId, AspectLine aspect)
		{
			DataRow dr = tbl.NewRow();
			dr["LineAspectId"] = aspect.Id;
			dr["DomainId"] = domainId;
			// The enum is cast directly to int here, while InsertPen maps it through
			// LineStyleToInt32. The two give the same number only where the enum values match that
			// switch.
			dr["PenStyleId"] = SqlQueryService.GetDataTableParameter((int)aspect.LineStyle);
			dr["InsideColor"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(aspect.LineColor));
			// The widths are cast to double to match the double width columns created in
			// CreateLineAspect.
			dr["InsideWidth"] = SqlQueryService.GetDataTableParameter((double)aspect.LineWidth);
			dr["OutsideColor"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(aspect.BackgroundColor));
			dr["OutSideWidth"] = SqlQueryService.GetDataTableParameter((double)aspect.LineWidth);
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Surface

		/// <summary>
		/// Create a data table for surface aspect
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreateSurfaceAspect()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("SurfaceAspectId", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				// A surface stores only references to a brush row and a pen row. Those rows come
				// from InsertBrush and InsertPen using the same aspect's BrushId and PenId.
				tbl.Columns.Add("BrushId", typeof(Guid));
				tbl.Columns.Add("PenId", typeof(Guid));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a surface aspect into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The surface aspect to insert</param>
		public static void InsertSurfaceAspect(DataTable tbl, int domainId, AspectSurface aspect)
		{
			DataRow dr = tbl.NewRow();
			dr["SurfaceAspectId"] = aspect.Id;
			dr["DomainId"] = domainId;
			dr["BrushId"] = SqlQueryService.GetDataTableParameter(aspect.BrushId);
			dr["PenId"] = SqlQueryService.GetDataTableParameter(aspect.PenId);
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Pen

		/// <summary>
		/// Create a data table for pen
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreatePen()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("Id", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				tbl.Columns.Add("PenStyleId", typeof(int));
				tbl.Columns.Add("Color", typeof(int));
				// A pen width is an int column here, unlike the double widths in the line aspect
				// table.
				tbl.Columns.Add("Width", typeof(int));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a pen into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The surface aspect from which the pen must be retrieved</param>
		public static void InsertPen(DataTable tbl, int domainId, AspectSurface aspect)
		{
			// The pen row's Id is the surface's PenId, which is how the surface row in
			// CreateSurfaceAspect refers to it.
			InsertPen(tbl, domainId, aspect.PenId, aspect.LineStyle, aspect.LineColor, aspect.LineWidth);
		}

		/// <summary>
		/// Insert a pen into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="id">The pen id</param>
		/// <param name="penStyle">The pen style</param>
		/// <param name="color">The pen color</param>
		/// <param name="width">The pen width</param>
		public static void InsertPen(DataTable tbl, int domainId, Guid id, LineStyle penStyle, Color color, int width)
		{
			DataRow dr = tbl.NewRow();
			dr["Id"] = id;
			dr["DomainId"] = domainId;
			// The style is stored through the fixed mapping in LineStyleToInt32, not the raw enum
			// value.
			dr["PenStyleId"] = LineStyleToInt32(penStyle);
			dr["Color"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(color));
			dr["Width"] = SqlQueryService.GetDataTableParameter(width);
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Brush

		/// <summary>
		/// Create a data table for brush
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreateBrush()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("Id", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				tbl.Columns.Add("BrushPatternId", typeof(Guid));
				tbl.Columns.Add("BackgroundColor", typeof(int));
				tbl.Columns.Add("PatternColor", typeof(int));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a brush into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="aspect">The surface aspect from which the brush must be retrieved</param>
		public static void InsertBrush(DataTable tbl, int domainId, AspectSurface aspect)
		{
			// This reads BrushPattern.Id, so the surface's BrushPattern must not be null.
			InsertBrush(tbl, domainId, aspect.BrushId, aspect.BrushPattern.Id, aspect.FillColor, aspect.PatternColor);
		}

		/// <summary>
		/// Insert a brush into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="id">The brush id</param>
		/// <param name="brushPatternId">The brush pattern id</param>
		/// <param name="fillColor">The brush fill color</param>
		/// <param name="patternColor">The brush pattern color</param>
		public static void InsertBrush(DataTable tbl, int domainId, Guid id, Guid brushPatternId, Color fillColor, Color patternColor)
		{
			DataRow dr = tbl.NewRow();
			dr["Id"] = id;
			dr["DomainId"] = domainId;
			// The "no brush" pattern and Guid.Empty both reach GetDataTableParameter as null, so
			// no pattern reference is stored for them.
			dr["BrushPatternId"] = SqlQueryService.GetDataTableParameter(GetBrushPatternId(brushPatternId));
			dr["BackgroundColor"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(fillColor));
			dr["PatternColor"] = SqlQueryService.GetDataTableParameter(ColorConverter.FromColor(patternColor));
			tbl.Rows.Add(dr);
		}

		#endregion

		#region BrushPattern

		/// <summary>
		/// Create a data table for brush pattern
		/// </summary>
		/// <returns>The associated data table</returns>
		public static DataTable CreateBrushPattern()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("Id", typeof(Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				// The resource id is kept as a string key, with no conversion.
				tbl.Columns.Add("ResourceId", typeof(string));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		/// <summary>
		/// Insert a brush pattern into a specified data table
		/// </summary>
		/// <param name="tbl">The data table to update</param>
		/// <param name="domainId">The domain id</param>
		/// <param name="id">The brush pattern id</param>
		/// <param name="resourceId">The brush pattern resource id</param>
		public static void InsertBrushPattern(DataTable tbl, int domainId, Guid id, string resourceId)
		{
			DataRow dr = tbl.NewRow();
			dr["Id"] = id;
			dr["DomainId"] = domainId;
			dr["ResourceId"] = SqlQueryService.GetDataTableParameter(resourceId);
			tbl.Rows.Add(dr);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Treats two values as "no pattern": the BrushPattern.IdNoBrush sentinel and an unset
		/// Guid.Empty. Any other id is passed through unchanged.
		/// </summary>
		private static Guid? GetBrushPatternId(Guid brushPatternId)
		{
			return ((brushPatternId == BrushPattern.IdNoBrush) || (brushPatternId == Guid.Empty)) ? null : (Guid?)brushPatternId;
		}

		/// <summary>
		/// Convert a line style into an int
		/// </summary>
		/// <param name="lineStyle">The line style to convert</param>
		/// <returns>The associated int</returns>
		public static int LineStyleToInt32(LineStyle lineStyle)
		{
			// This is a fixed number per style, from Solid = 0 to SmallDot = 10, independent of
			// how the enum is declared. Stored pen rows rely on these numbers, so existing numbers
			// must not change.
			switch (lineStyle)
			{
				case LineStyle.Solid:
					return 0;
				case LineStyle.Dash:
					return 1;
				case LineStyle.Dot:
					return 2;
				case LineStyle.DashDot:
					return 3;
				case LineStyle.DashDotDot:
					return 4;
				case LineStyle.LongDash:
					return 5;
				case LineStyle.LongDashDot:
					return 6;
				case LineStyle.LongDashDotDot:
					return 7;
				case LineStyle.ShortDash:
					return 8;
				case LineStyle.ShortDashDotDot:
					return 9;
				case LineStyle.SmallDot:
					return 10;
				// Any style not listed here is stored as 0, the same number as Solid.
				default:
					return 0;
			}
		}

		#endregion
	}
}
