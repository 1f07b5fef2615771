/*
 * Four legend makers for cadastral plot views group plots by city, farm, farming kind or owner.
 * The abstract base sets the shared part: each plot counts with its SurfaceForLegend and is drawn
 * as a polygon. Subclasses only map a plot to an aspect id and a label, using a lookup dictionary
 * that must be assigned before the legend is built. When a key is unset or not in the dictionary,
 * the plot is grouped under DefaultAspectId and labelled with a localized "without" text.
 */
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using System;
using System.Collections.Generic;
using System.Text;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Map.Representation.Legend.CadastralPlot
{
	/// <summary>
	/// Surface and geometry type are fixed for all cadastral plot legends, so
	/// GetItemLegendsWithGeometryType yields exactly one Polygon entry per legend item.
	/// </summary>
	public abstract class CadastralPlotLegendMaker : LegendMaker<CadastralPlotView>
	{
		protected abstract override Guid GetAspectId(CadastralPlotView inputItem);

		protected abstract override string GetLabel(CadastralPlotView inputItem);

		protected override decimal GetSurface(CadastralPlotView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

        protected override GeometryType GetGeometryType(CadastralPlotView inputItem)
        {
			return GeometryType.Polygon;
		}
	}

	public class CityCadastralPlotLegendMaker : CadastralPlotLegendMaker
	{
		/// <summary>
		/// Must be assigned before a legend is built, since both overrides read it without a null
		/// check; keys are city Guids parsed from the plot's CityId string.
		/// </summary>
		public Dictionary<Guid, CityPV> Cities { get; set; }

		protected override Guid GetAspectId(CadastralPlotView inputItem)
		{
			CityPV city = null;

            // CityId is a string: a null or empty value skips the lookup, while a non-empty value
            // that is not a valid Guid makes the Guid constructor throw FormatException.
            if(!string.IsNullOrEmpty(inputItem.CityId))
            {
				Cities.TryGetValue(new Guid(inputItem.CityId), out city);
			}			

			// A known city without an Aspect is grouped under DefaultAspectId, but GetLabel still
			// returns its name; LegendMaker labels a group from its first input, so that name can
			// end up labelling the default group.
			if (city != null && city.Aspect != null)
			{
				return city.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(CadastralPlotView inputItem)
		{
			CityPV city = null;

			if (!string.IsNullOrEmpty(inputItem.CityId))
			{
				Cities.TryGetValue(new Guid(inputItem.CityId), out city);
			}

			// Only a missing city gets the "without city" text; the Aspect is not checked here.
			if (city == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralplotForm.WithoutCity");
			}

			return city.Name;
		}
	}

	public class FarmCadastralPlotLegendMaker : CadastralPlotLegendMaker
	{
		/// <summary>
		/// Keyed by FarmId and must be set before a legend is built.
		/// </summary>
		public Dictionary<Guid, LookupFarm> Farms { get; set; }

		protected override Guid GetAspectId(CadastralPlotView inputItem)
		{
			LookupFarm farm;

			// On a miss, TryGetValue leaves farm null, which sends the plot to DefaultAspectId.
			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm != null && farm.Aspect != null)
			{
				return farm.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(CadastralPlotView inputItem)
		{
			LookupFarm farm;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.WithoutFarm");
			}

			return farm.Name;
		}
	}

	public class FarmingKindCadastralPlotLegendMaker : CadastralPlotLegendMaker
	{
		/// <summary>
		/// Keyed by the FarmingKind value; plots whose FarmingKindId is null skip the lookup.
		/// </summary>
		public Dictionary<FarmingKind, LookupFarmingKind> FarmingKinds { get; set; }

		protected override Guid GetAspectId(CadastralPlotView inputItem)
		{
			LookupFarmingKind farmKind = null;

			if (inputItem.FarmingKindId.HasValue)
			{
				this.FarmingKinds.TryGetValue(inputItem.FarmingKindId.Value, out farmKind);
			}

			if (farmKind != null && farmKind.Aspect != null)
			{
				return farmKind.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(CadastralPlotView inputItem)
		{
			LookupFarmingKind farmKind = null;

			if (inputItem.FarmingKindId.HasValue)
			{
				this.FarmingKinds.TryGetValue(inputItem.FarmingKindId.Value, out farmKind);
			}

			if (farmKind == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.WithoutFarmingKind");
			}

			return farmKind.Name;
		}
	}

	public class ThirdCadastralPlotLegendMaker : CadastralPlotLegendMaker
	{
		/// <summary>
		/// Keyed by OwnerId; a null OwnerId skips the lookup, so the plot counts as having no
		/// owner.
		/// </summary>
		public Dictionary<Guid, LookupThird> Thirds { get; set; }

		protected override Guid GetAspectId(CadastralPlotView inputItem)
		{
			LookupThird third = null;

			if(inputItem.OwnerId != null)
			{
				this.Thirds.TryGetValue(inputItem.OwnerId.Value, out third);
			}
			
			if (third != null && third.Aspect != null)
			{
				return third.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(CadastralPlotView inputItem)
		{
			LookupThird third = null;

			if (inputItem.OwnerId != null)
			{
				this.Thirds.TryGetValue(inputItem.OwnerId.Value, out third);
			}

			if (third == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.CadastralPlot.InputCadastralPlotForm.WithoutOwner");
			}

			return third.Name;
		}
	}
}
