/*
 * Builds an IDataReader of crops for the printing filter along one of two paths. Without
 * BlankItemParams it delegates to LegacyCropLoader. Otherwise it loads margin crops for the
 * selected plots, pads them with blank items through BlankAdder, and copies them into a DataTable
 * built by CreateDataTable. Execute must run before Reader is read. If the margin path fails,
 * Reader is not assigned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Crop;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.DataAccess.Crop;

public sealed class CropLoader
{
	private BusinessResult _br;

	public BusinessResult BR
	{
		get
		{
			// Created on first read so that both loaders below report into the same
			// BusinessResult, whether or not a caller supplied one.
			if (_br == null)
			{
				_br = new BusinessResult();
			}
			return _br;
		}
		set
		{
			_br = value;
		}
	}

	public CropFilter Filter { get; set; }

	public string OrderBy { get; set; }

	public BlankItemParams BlankItemParams { get; set; }

	public IDataReader Reader { get; private set; }

	public void Execute()
	{
		if (BlankItemParams == null)
		{
			Reader = new LegacyCropLoader((ConnectBase)null, BR).Load(Filter, OrderBy);
			return;
		}
		// Connect is not set here, so the loader's session receives a null ConnectBase, just as
		// the legacy path passes null explicitly.
		MarginCropLoader marginCropLoader = new MarginCropLoader
		{
			BR = BR,
			PlotIds = Filter.SelectedPlotsId
		};
		marginCropLoader.Execute();
		if (BR.IsSuccess)
		{
			BlankAdder<EconomicMarginCrop> blankAdder = new BlankAdder<EconomicMarginCrop>
			{
				In = marginCropLoader.Crops,
				BlankItemParams = BlankItemParams,
				BlankItemCreator = EconomicMarginCrop.CreateBlank
			};
			// Groups by crop Name and orders each group by YearId, so all campaigns of one crop
			// stay together in the padded output.
			blankAdder.Execute((EconomicMarginCrop sb) => sb.Name, (IEnumerable<EconomicMarginCrop> items) => items.OrderBy((EconomicMarginCrop item) => item.YearId).ToList());
			DataTable dataTable = CreateDataTable();
			PopulateDataTable(blankAdder.Out, dataTable);
			Reader = dataTable.CreateDataReader();
		}
	}

	public static void PopulateDataTable(List<EconomicMarginCrop> crops, DataTable dt)
	{
		foreach (EconomicMarginCrop crop in crops)
		{
			// Argument order must match the column order in CreateDataTable; IsBlank is stored as
			// 1 or 0 in the short column EST_VIDE.
			dt.Rows.Add(crop.Id, crop.Name, crop.UnitSymbol, crop.UnitConvFactor, crop.TheoricalVineFeetNumber, crop.RealVineFeetNumber, crop.DeadVineFeetNumber, crop.YearId, crop.HarvestYearId, crop.IsBlank ? 1 : 0);
		}
	}

	public static DataTable CreateDataTable()
	{
		return new DataTable
		{
			Columns = 
			{
				{ "IDT", typeof(Guid) },
				{ "NOM", typeof(string) },
				{ "UNITE", typeof(string) },
				{ "CONVERSION", typeof(decimal) },
				{ "NBRE_PIEDS_THEORIQUE", typeof(decimal) },
				{ "NBRE_PIEDS_REELS", typeof(decimal) },
				{ "NBRE_PIEDS_MORTS", typeof(decimal) },
				{ "CAMPAGNE", typeof(int) },
				{ "CAMPAGNE_IDT", typeof(Guid) },
				{ "EST_VIDE", typeof(short) }
			},
			Locale = System.Globalization.CultureInfo.CurrentCulture
		};
	}
}
