/*
 * Builds a lookup of harvests that still have stock in storage. Movement rows of the Stocked
 * destination kind are fetched for the filter's farms and harvest year, merged into one row per
 * harvest with a summed remaining quantity, and given the harvest's unit. They are then filtered
 * in memory for display. LoadEntities runs this whole path, while KeyToEntity resolves a single
 * key through the same loading but skips the in-memory filtering. The view exposes each row for
 * binding and converts the remaining quantity into the harvest's unit when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// One row per harvest, built by Load from possibly several movement rows.
	/// </summary>
	public class LookupHarvestStockedMovement
	{
		public Guid HarvestId { get; set; }

		public string HarvestName { get; set; }

		/// <summary>
		/// Sum of RemainingQuantity over all movement rows of this harvest, without rounding.
		/// </summary>
		public decimal RemainingQuantity { get; set; }

		public Guid HarvestYearId { get; set; }

		public Guid FarmId { get; set; }

		/// <summary>
		/// Stays Guid.Empty when the harvest lookup finds no harvest for HarvestId.
		/// </summary>
		public Guid UnitId { get; set; }
	}

	public class LookupHarvestStockedMovementFilter : LookupFilterBase<Guid>
	{
		/// <summary>
		/// Null means no farm restriction in ConvertToPublicResult; an empty list there hides every
		/// row.
		/// </summary>
		public List<Guid> FarmIds { get; set; }

		/// <summary>
		/// Guid.Empty turns off the year filter in ConvertToPublicResult.
		/// </summary>
		public Guid HarvestYearId { get; set; }

		/// <summary>
		/// When true, rows whose summed RemainingQuantity is zero or negative are hidden.
		/// </summary>
		public bool HaveRemainingQuantity { get; set; }

		/// <summary>
		/// Liste des ID de produit à masquer
		/// </summary>
		public HashSet<Guid> ToHide { get; set; }
	}

	public class LookupHarvestStockedMovementModule : LookupModuleBase<LookupHarvestStockedMovementModule,
		LookupHarvestStockedMovement, LookupHarvestStockedMovementView, Guid, LookupHarvestStockedMovementFilter,
		EntityViewBase<LookupHarvestStockedMovementFilter>>
	{
		/// <summary>
		/// The text shown for a view is the harvest name alone.
		/// </summary>
		protected override string ViewToText(LookupHarvestStockedMovementView view)
		{
			return view.HarvestName;
		}

		/// <summary>
		/// Keys are harvest ids, which are distinct per row because Load groups by HarvestId.
		/// </summary>
		protected override Guid EntityToKey(LookupHarvestStockedMovement entity)
		{
			return entity.HarvestId;
		}

		/// <summary>
		/// Loads only the given harvest with the same farm, year and Stocked criteria as
		/// LoadEntities, but without ConvertToPublicResult. A key hidden by HaveRemainingQuantity,
		/// ToHide or the search text therefore still resolves. Returns null when no movement
		/// matches.
		/// </summary>
		protected override LookupHarvestStockedMovement KeyToEntity(Guid key)
		{
			LookupHarvestMovementFilter filter = new LookupHarvestMovementFilter();
			filter.FarmIds = Params.Entity.FarmIds;
			filter.HarvestYearId = Params.Entity.HarvestYearId;
			filter.HarvestDestinationKind = HarvestDestinationKind.Stocked;
			filter.HarvestId = key;
			return Load(filter).FirstOrDefault();
		}

		protected override IEnumerable<LookupHarvestStockedMovement> LoadEntities()
		{
			LookupHarvestMovementFilter filter = new LookupHarvestMovementFilter();
			filter.FarmIds = Params.Entity.FarmIds;
			filter.HarvestYearId = Params.Entity.HarvestYearId;
			filter.HarvestDestinationKind = HarvestDestinationKind.Stocked;
			IEnumerable<LookupHarvestStockedMovement> result = Load(filter);
			// HaveRemainingQuantity, ToHide, FilterValue and SelectedKeys are not sent to the data
			// provider; they are applied here in memory, after the year and farm criteria are
			// applied again.
			result = ConvertToPublicResult(Params.Entity, result);
			return result;
		}

		private List<LookupHarvestStockedMovement> Load(LookupHarvestMovementFilter filter)
		{
			BusinessResult<List<LookupHarvestMovement>> methodResult
				= InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description).GetEntities(filter);
			// The provider result is checked before its Value is read below.
			CheckBusinessResult(methodResult);

			List<LookupHarvestStockedMovement> result = new List<LookupHarvestStockedMovement>();
			// Example: movements of one harvest with remaining 10, -4 and 2 give a single row with
			// RemainingQuantity 8, while name, year and farm come from the first of them.
			foreach (var grouping in methodResult.Value.GroupBy(item => item.HarvestId))
			{
				LookupHarvestMovement firstItem = grouping.First();
				LookupHarvestStockedMovement lookupHarvestMovement = new LookupHarvestStockedMovement();
				lookupHarvestMovement.HarvestId = firstItem.HarvestId;
				lookupHarvestMovement.HarvestName = firstItem.HarvestName;
				lookupHarvestMovement.HarvestYearId = firstItem.HarvestYearId;
				lookupHarvestMovement.FarmId = firstItem.FarmId;
				lookupHarvestMovement.RemainingQuantity = grouping.Sum(item => item.RemainingQuantity);
				result.Add(lookupHarvestMovement);
			}
			// UnitId is filled after grouping, so the harvest lookup reads each distinct harvest
			// once.
			CompleteWithHarvestDatas(result);
			return result;
		}

		private void CompleteWithHarvestDatas(ICollection<LookupHarvestStockedMovement> items)
		{
			LookupHarvestDataProvider lookupHarvestDataProvider = 
				InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description);
			Lanlavik.PV.Common.Harvest.LookupHarvestFilter filter = 
				new Lanlavik.PV.Common.Harvest.LookupHarvestFilter();
			filter.LoadingLevel = LoadingLevel.Minimal;
			// Only the ids of the grouped rows are requested, at minimal loading level, before
			// each is read back with GetEntity.
			filter.IdsToLoad = new HashSet<Guid>(items.Select(item => item.HarvestId));
			CheckBusinessResult(lookupHarvestDataProvider.GetEntities(filter));
			foreach (LookupHarvestStockedMovement item in items)
			{
				Lanlavik.PV.Common.Harvest.LookupHarvest harvest = lookupHarvestDataProvider.GetEntity(item.HarvestId);
				// An unknown harvest leaves UnitId at Guid.Empty.
				if (harvest != null)
				{
					item.UnitId = harvest.UnitId;
				}
			}
		}

		private static List<LookupHarvestStockedMovement> ConvertToPublicResult(
			LookupHarvestStockedMovementFilter filter, IEnumerable<LookupHarvestStockedMovement> cachedResult)
		{
			ItemsVisibility<LookupHarvestStockedMovement> harvestStockedMovements = new ItemsVisibility<LookupHarvestStockedMovement>(cachedResult);
			if (filter.HarvestYearId != Guid.Empty)
			{
				harvestStockedMovements.Hide(item => item.HarvestYearId != filter.HarvestYearId);
			}
			if (filter.FarmIds != null)
			{
				HashSet<Guid> farmIds = new HashSet<Guid>(filter.FarmIds);
				harvestStockedMovements.Hide(item => !farmIds.Contains(item.FarmId));
			}
			if (filter.HaveRemainingQuantity)
			{
				harvestStockedMovements.Hide(item => item.RemainingQuantity <= 0);
			}
			if (filter.ToHide != null)
			{
				harvestStockedMovements.Hide(item => filter.ToHide.Contains(item.HarvestId));
			}
			// Matching ignores case and diacritics and looks only at HarvestName.
			if (filter.FilterValue != null)
			{
				StringWithoutDiacriticsSearch search = new StringWithoutDiacriticsSearch();
				search.Search = filter.FilterValue;
				search.IgnoreCase = true;
				harvestStockedMovements.Hide(item => !search.ContainsSearch(item.HarvestName));
			}
			// Show comes after all Hide calls; moving it earlier would let a later Hide act on the
			// selected items again.
			if (filter.SelectedKeys != null)
			{
				harvestStockedMovements.Show(item => filter.SelectedKeys.Contains(item.HarvestId));
			}
			return harvestStockedMovements.GetVisible();
		}
	}

	public class LookupHarvestStockedMovementView : EntityViewBase<LookupHarvestStockedMovement>
	{
		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, Guid> HarvestIdProperty = 
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, Guid>("HarvestId");
		public Guid HarvestId
		{
			get { return GetValue(HarvestIdProperty); }
			set { SetValue(HarvestIdProperty, value); }
		}

		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, string> HarvestNameProperty =
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, string>("HarvestName");
		public string HarvestName
		{
			get { return GetValue(HarvestNameProperty); }
			set { SetValue(HarvestNameProperty, value); }
		}

		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, Guid> HarvestYearIdProperty =
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, Guid>("HarvestYearId");
		public Guid HarvestYearId
		{
			get { return GetValue(HarvestYearIdProperty); }
			set { SetValue(HarvestYearIdProperty, value); }
		}

		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, Guid> FarmIdProperty =
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, Guid>("FarmId");
		public Guid FarmId
		{
			get { return GetValue(FarmIdProperty); }
			set { SetValue(FarmIdProperty, value); }
		}

		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, Guid> UnitIdProperty =
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, Guid>("UnitId");
		public Guid UnitId
		{
			get { return GetValue(UnitIdProperty); }
			set { SetValue(UnitIdProperty, value); }
		}

		public static readonly EntityValueProperty<LookupHarvestStockedMovement,
			LookupHarvestStockedMovementView, decimal> RemainingQuantityProperty = 
			new EntityValueProperty<LookupHarvestStockedMovement, LookupHarvestStockedMovementView, decimal>("RemainingQuantity");
		public decimal RemainingQuantity
		{
			get { return GetValue(RemainingQuantityProperty); }
			set { SetValue(RemainingQuantityProperty, value); }
		}

		/// <summary>
		/// Divides RemainingQuantity by the Conversion of the unit found for UnitId, e.g. 1500 with
		/// Conversion 1000 gives 1.5. The unit is looked up on every read, not stored.
		/// </summary>
		public decimal RemainingQuantityHarvestUnit
		{
			get
			{
				var unit = Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId);
				return (decimal)RemainingQuantity / unit.Conversion;
			}
		}

		public string UnitSymbol
		{
			get
			{
				// Looked up again on each read, in the same way as RemainingQuantityHarvestUnit.
				return Module.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(UnitId).Symbol;
			}
		}
	}
}
