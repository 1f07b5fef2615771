/*
 * Appends two DateTime columns to each row read from a data reader: the actual start date of the
 * crop cycle of the row's plot, and that of its previous undersown when that column is configured
 * and not null. Source ordinals are resolved on the first row only. Each date comes from running
 * the CropCycleStartDateComputer built in the constructor on a one-item list that pairs the id
 * with a fresh CropCycle, then reading ActualStartDate back from that same CropCycle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Engine.DataAccess
{
	/// <summary>
	///	"PARC_DATEDEBUTCYCLE", "System.DateTime" => "System.DBNull" if the plot shall have no crop cycle
	///	"PINTERPREC_DATEDEBUTCYCLE", "System.DateTime" => "System.DBNull" if the plot shall have no previous undersown
	/// </summary>
	public class AddCropCycleActualStartDate : ColumnsAdder
	{
		private readonly string _srcPlotIdColName;
		private readonly string _srcPrevUndersownIdColName;
		private readonly CropCycleStartDateComputer _computer;

		private int _plotIdColIndex;
		private int _prevUndersownIdColIndex;

		public AddCropCycleActualStartDate(string srcPlotIdColName, string srcPrevUndersownIdColName, ConnectBase conn, BusinessResult br)
		{
			_srcPlotIdColName = srcPlotIdColName;
			_srcPrevUndersownIdColName = srcPrevUndersownIdColName;
			_computer = new CropCycleStartDateComputer(conn, br);
			_computer.PreloadWholeFarms = true;
			_computer.SetAllCropCycleProperties = true;

			// -1 means not yet resolved; the undersown index stays -1 when no column name was
			// given, which turns off the second lookup in NextRow.
			_plotIdColIndex = -1;
			_prevUndersownIdColIndex = -1;
		}

		public override IEnumerable<DataReaderColumn> GetColumnsDescription()
		{
			yield return new DataReaderColumn("PARC_DATEDEBUTCYCLE", typeof(DateTime));
			yield return new DataReaderColumn("PINTERPREC_DATEDEBUTCYCLE", typeof(DateTime));
		}

		public override void NextRow(IDataReader src, object[] dst, int dstIndex)
		{
			if (_plotIdColIndex < 0)
			{
				_plotIdColIndex = src.GetOrdinal(_srcPlotIdColName);
				if (_srcPrevUndersownIdColName != null)
				{
					_prevUndersownIdColIndex = src.GetOrdinal(_srcPrevUndersownIdColName);
				}
			}

			var input = new Tuple<Guid, CropCycle>(src.GetGuid(_plotIdColIndex), new CropCycle());

			_computer.Execute(input.Yield().ToList());

			dst[dstIndex] = input.Item2.ActualStartDate;

			// When the undersown column is not configured, or its value is DBNull, dst[dstIndex +
			// 1] is left as it was.
			if (_prevUndersownIdColIndex >= 0 && !src.IsDBNull(_prevUndersownIdColIndex))
			{
				input = new Tuple<Guid, CropCycle>(src.GetGuid(_prevUndersownIdColIndex), new CropCycle());

				_computer.Execute(input.Yield().ToList());

				dst[dstIndex + 1] = input.Item2.ActualStartDate;
			}
		}
	}
}
