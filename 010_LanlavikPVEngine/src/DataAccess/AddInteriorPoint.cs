/*
 * Finds an interior point of each row's WKB geometry, reprojects it to EPSG:4326 and writes its X
 * and Y as sexagesimal strings into two appended columns. Init resolves the source ordinals and
 * creates a TransformationCache on the first row; the cache doubles as the "already initialised"
 * flag and is disposed with the adder. Rows whose geometry is null or DBNull get two empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
	/// <summary>
	/// Result columns:
	/// PARC_COORDONNEES_CENTRE_X - string
	/// PARC_COORDONNEES_CENTRE_Y - string
	/// </summary>
	public class AddInteriorPoint : ColumnsAdder
	{
		private readonly string _srcMapObjectColName;
		private readonly string _srcSrsIdColName;

		private int _mapObjectColIndex;
		private int _srsIdColIndex;
		/// <summary>
		/// Null until the first row; Init returns at once whenever it is set, so ordinals are
		/// looked up only once.
		/// </summary>
		private TransformationCache _transformations;

		public AddInteriorPoint(string srcMapObjectColName, string srcSrsIdColName)
		{
			_srcMapObjectColName = srcMapObjectColName;
			_srcSrsIdColName = srcSrsIdColName;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _transformations != null)
			{
				_transformations.Dispose();
			}
			_transformations = null;
			base.Dispose(disposing);
		}

		public override IEnumerable<DataReaderColumn> GetColumnsDescription()
		{
			yield return new DataReaderColumn("PARC_COORDONNEES_CENTRE_X", typeof(string));
			yield return new DataReaderColumn("PARC_COORDONNEES_CENTRE_Y", typeof(string));
		}

		public override void NextRow(IDataReader src, object[] dst, int dstIndex)
		{
			Init(src);
			string x = String.Empty;
			string y = String.Empty;
			// The geometry and SRS id are read from dst at the source reader's ordinals, so dst
			// must already hold the source values at those positions.
			if (dst[_mapObjectColIndex] != DBNull.Value && dst[_mapObjectColIndex] != null)
			{
				var mapObject = GeometryBase.FromWKB(dst[_mapObjectColIndex] as byte[], dst[_srsIdColIndex] as string);
				var interiorPointFinder = new InteriorPointFinder();
				mapObject.Accept(interiorPointFinder);
				var interiorPoint = interiorPointFinder.Result;
				interiorPoint = _transformations.Get(mapObject.SrsId, "EPSG:4326").Forward(interiorPoint);
				// Converted to radians since the RadToSexagesimal calls below are given radian
				// values; X and Y differ only in the boolean flag passed.
				interiorPoint = Angular.DegToRad(interiorPoint);
				x = Angular.RadToSexagesimal(interiorPoint.X, false, 2, CultureInfo.InvariantCulture);
				y = Angular.RadToSexagesimal(interiorPoint.Y, true, 2, CultureInfo.InvariantCulture);
			}
			
			dst[dstIndex] = x;
			dst[dstIndex+1] = y;
		}

		private void Init(IDataReader src)
		{
			if (_transformations != null)
			{
				return;
			}

			_mapObjectColIndex = src.GetOrdinal(_srcMapObjectColName);
			_srsIdColIndex = src.GetOrdinal(_srcSrsIdColName);
			_transformations = new TransformationCache();
		}
	}
}
