using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.UI;
using Lanlavik.Data;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.Synthesis
{
	/// <summary>
	/// Convertisseur du type de l'unité de valeur
	/// </summary>
	public class AmountKindConverter
	{
		#region Fields (7)

		private readonly CropEconomicView _cropEconomic;
		private readonly ListView<CropEconomicItemView> _cropEconomicItems;
		private readonly CropEconomicItemCollection _cropCostBalancings;
		private readonly EconomicItemSumCollection _economicItemSums;
		private readonly decimal _yieldUnitConversion;
		private readonly List<CalculatedEconomicKindColorName> _calculatedEconomicKindColors;
		private readonly decimal _totalHarvest;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="AmountKindConverter"/>
		/// </summary>
		/// <param name="cropEconomic">Situation économique</param>
		/// <param name="cropCostBalancings">Liste des équilibre des coûts</param>
		/// <param name="economicItemSums">Liste des sommes de postes économique</param>
		/// <param name="calculatedEconomicKindColors">Liste des kind de calcul économique</param>
		/// <param name="yieldUnitConversion">Conversion du total de récolte</param>
		public AmountKindConverter(CropEconomicView cropEconomic, CropEconomicItemCollection cropCostBalancings, EconomicItemSumCollection economicItemSums, List<CalculatedEconomicKindColorName> calculatedEconomicKindColors, decimal yieldUnitConversion)
		{
			_cropEconomic = cropEconomic;
			_cropEconomicItems = cropEconomic.CropEconomicItems;
			_cropCostBalancings = cropCostBalancings;
			_economicItemSums = economicItemSums;
			_calculatedEconomicKindColors = calculatedEconomicKindColors;
			_yieldUnitConversion = yieldUnitConversion;
			if (_cropEconomicItems != null && _cropEconomicItems.Count > 0)
			{
				// Items whose surface or yield is null add 0 rather than nulling the total; it
				// stays 0 when there are no items, which turns off the yield-unit path.
				_totalHarvest = _cropEconomicItems
					.Sum(item => ((item.CurrentHarvestYearSurface * item.CurrentHarvestYearRealizedYield) / _yieldUnitConversion) ?? 0);
			}
		}

		#endregion Constructors

		#region Methods (14)

		/// <summary>
		/// Converti les données en fonction du type d'unité
		/// </summary>
		/// <param name="current">Type d'unité de valeur</param>
		public void Execute(AmountKind current)
		{
			switch (current)
			{
				case AmountKind.Global:
					ConvertToGlobal();
					break;
				case AmountKind.YieldUnit:
					ConvertToYieldUnit();
					break;
				case AmountKind.PlotSurfaceUnit:
					ConvertToPlotSurfaceUnit();
					break;
			}
		}

		/// <summary>
		/// Convertir en valeur globale
		/// </summary>
		private void ConvertToGlobal()
		{
			ConvertCropCostBalancings();
			ConvertEconomicItemSumsToGlobal();
			ConvertCropEconomicToGlobal();
		}

		/// <summary>
		/// Convertir en unité de rendement
		/// </summary>
		private void ConvertToYieldUnit()
		{
			ConvertCropCostBalancings();
			ConvertEconomicItemSumsToYieldUnit();
			ConvertCropEconomicToYieldUnit();
		}

		/// <summary>
		/// Convertir en unité Ha
		/// </summary>
		private void ConvertToPlotSurfaceUnit()
		{
			ConvertCropCostBalancings();
			ConvertEconomicItemSumsToPlotSurfaceUnit();
			ConvertCropEconomicToPlotSurfaceUnit();
		}

		/// <summary>
		/// Convertir la liste des équilibres des coûts
		/// </summary>
		private void ConvertCropCostBalancings()
		{
			foreach (var item in _cropEconomicItems)
			{
				var entity = item.UpdatingEntity;
				// A crop is added only when it has a current quantity, a positive cost total and a
				// real crop id; it is deep-copied so later edits to the view entity do not reach
				// the balancing list.
				if (entity.CurrentHarvestYearQuantity > 0 && GetTotalCropCostBalancing(entity) > 0 && entity.CropId != Guid.Empty)
				{
					// Items are appended on every Execute call, so the caller has to clear the
					// collection first or the same crops are listed twice.
					_cropCostBalancings.Add(CloneableManager.DeepCopy(entity));
				}
			}
		}

		/// <summary>
		/// Renvoi la somme total des postes économiques de l'équilibre des couts
		/// </summary>
		/// <param name="item">Item de l'élement économique</param>
		/// <returns>Total équilibre des couts</returns>
		private static int GetTotalCropCostBalancing(CropEconomicItem item)
		{
			// Margin is left out of this sum, so only cost items decide whether a crop needs
			// balancing.
			var total = item.CurrentHarvestYearEconomicItemEquipment + item.CurrentHarvestYearEconomicItemFarmLabor +
				item.CurrentHarvestYearEconomicItemFertilizer + item.CurrentHarvestYearEconomicItemFuelLubricant +
				item.CurrentHarvestYearEconomicItemOperation + item.CurrentHarvestYearEconomicItemOtherCost +
				item.CurrentHarvestYearEconomicItemOtherSupply + item.CurrentHarvestYearEconomicItemPhyto +
				item.CurrentHarvestYearEconomicItemSeedPlant;
			// The cast truncates toward zero, so a cost total between 0 and 1, such as 0.6,
			// becomes 0 and the crop is left out of the balancing list.
			return (int)total;
		}

		/// <summary>
		/// Convertir la liste des sommes de type d'élement économique en valeur globale
		/// </summary>
		private void ConvertEconomicItemSumsToGlobal()
		{
			foreach (var calculatedEconomicKind in _calculatedEconomicKindColors)
			{
				var item = ComputeEconomicItemSum(_cropEconomicItems, calculatedEconomicKind);
				if (item != null)
				{
					_economicItemSums.Add(item);
				}
			}
		}

		/// <summary>
		/// Convertir la liste des sommes de type d'élement économique en unité de rendement
		/// </summary>
		private void ConvertEconomicItemSumsToYieldUnit()
		{
			// With no harvest, a per-yield value cannot be computed, so no sums are added and the
			// list stays as the caller left it.
			if (!_cropEconomicItems.Any() || _totalHarvest == 0)
			{
				return;
			}

			foreach (var calculatedEconomicKind in _calculatedEconomicKindColors)
			{
				var item = ComputeEconomicItemSum(_cropEconomicItems, calculatedEconomicKind, _totalHarvest);
				if (item != null)
				{
					_economicItemSums.Add(item);
				}
			}
		}

		/// <summary>
		/// Convertir la liste des sommes de type d'élement économique en unité Ha
		/// </summary>
		private void ConvertEconomicItemSumsToPlotSurfaceUnit()
		{
			// The divisor used here is the total current quantity, so a zero quantity would raise
			// DivideByZeroException if it reached ComputeEconomicItemSum.
			if (!_cropEconomicItems.Any() || _cropEconomic.TotalCurrentHarvestYearQuantity == 0)
			{
				return;
			}

			foreach (var calculatedEconomicKind in _calculatedEconomicKindColors)
			{
				var item = ComputeEconomicItemSum(_cropEconomicItems, calculatedEconomicKind, _cropEconomic.TotalCurrentHarvestYearQuantity);
				if (item != null)
				{
					_economicItemSums.Add(item);
				}
			}
		}

		/// <summary>
		/// Renvoi le totale du poste économique
		/// </summary>
		/// <param name="items">Collection element économique</param>
		/// <param name="kind">Type d'element économique</param>
		/// <returns>Total du poste économique</returns>
		private static EconomicItemSum ComputeEconomicItemSum(ListView<CropEconomicItemView> items, CalculatedEconomicKindColorName kind)
		{
			// Dividing by 1 gives the raw total, so the global view shares the per-unit code path.
			return ComputeEconomicItemSum(items, kind, 1M);
		}

		/// <summary>
		/// Renvoi le totale du poste économique
		/// </summary>
		/// <param name="items">Collection element économique</param>
		/// <param name="kind">Type d'element économique</param>
		/// <param name="divideBy">Valeur à laquel on divise le résultat</param>
		/// <returns>Total du poste économique</returns>
		private static EconomicItemSum ComputeEconomicItemSum(ListView<CropEconomicItemView> items, CalculatedEconomicKindColorName kind, decimal divideBy)
		{
			var item = new EconomicItemSum();
			switch (kind.Kind)
			{
				case CalculatedEconomicKind.TotalCurrentSeedPlant:
					// Only crops with a current quantity above 0 are counted in every kind below,
					// so a crop with costs but no quantity adds nothing.
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemSeedPlant) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentFertilizer:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemFertilizer) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentPhyto:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemPhyto) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentOtherSupply:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemOtherSupply) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentOtherCost:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemOtherCost) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentOperation:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemOperation) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentFuelLubricant:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemFuelLubricant) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentSeedPlantAmortization:
					// This kind reads the equipment cost item.
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemEquipment) / divideBy;
					break;
				case CalculatedEconomicKind.TotalCurrentFarmLabor:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemFarmLabor) / divideBy;
					break;
				case CalculatedEconomicKind.TotalMargin:
					item.Sum = items.Where(x => x.Entity.CurrentHarvestYearQuantity > 0).Sum(i => i.Entity.CurrentHarvestYearEconomicItemMargin) / divideBy;
					break;
			}

			// Zero sums, including kinds with no case above, return null so the chart gets no
			// empty slices.
			if (item.Sum == 0)
			{
				return null;
			}

			// Fuel and lubricant take their label from a fixed resource key; every other kind gets
			// its label from its enum resource.
			item.EconomicItemName = kind.Kind == CalculatedEconomicKind.TotalCurrentFuelLubricant ? ApplicationResources.Instance.GetString("ReferenceResources.PV.EconomicItem.FuelLubricant") : EnumHelper.GetResourceString(kind.Kind);
			item.Color = kind.Color;
			return item;
		}

		/// <summary>
		/// Convertir la situation économique en valeur globale
		/// </summary>
		private void ConvertCropEconomicToGlobal()
		{
			_cropEconomic.TotalCurrentHarvestYearEconomicItemMargin = _cropEconomicItems.Sum(i => i.Entity.CurrentHarvestYearEconomicItemMargin);
			_cropEconomic.TotalPreviousHarvestYearEconomicItemMargin = _cropEconomicItems.Sum(i => i.Entity.PreviousHarvestYearEconomicItemMargin);
		}

		/// <summary>
		/// Convertir la situation économique en unité Ha
		/// </summary>
		private void ConvertCropEconomicToPlotSurfaceUnit()
		{
			// The global totals are computed first and then divided in place, so calling this
			// twice does not divide twice.
			ConvertCropEconomicToGlobal();
			if (_cropEconomic.TotalCurrentHarvestYearQuantity != 0)
			{
				// Example: a margin of 12000 over a quantity of 40 gives 300 per unit.
				_cropEconomic.TotalCurrentHarvestYearEconomicItemMargin /= _cropEconomic.TotalCurrentHarvestYearQuantity;
			}
			else
			{
				_cropEconomic.TotalCurrentHarvestYearEconomicItemMargin = 0;
			}

			if (_cropEconomic.TotalPreviousHarvestYearQuantity != 0)
			{
				_cropEconomic.TotalPreviousHarvestYearEconomicItemMargin /= _cropEconomic.TotalPreviousHarvestYearQuantity;
			}
			else
			{
				_cropEconomic.TotalPreviousHarvestYearEconomicItemMargin = 0;
			}
		}

		/// <summary>
		/// Convertir la situation économique en unité de rendement
		/// </summary>
		private void ConvertCropEconomicToYieldUnit()
		{
			ConvertCropEconomicToGlobal();
			if (_totalHarvest != 0)
			{
				// The current year uses the harvest cached at construction, so later edits to
				// surface or yield are not reflected here.
				_cropEconomic.TotalCurrentHarvestYearEconomicItemMargin /= _totalHarvest;
			}
			else
			{
				_cropEconomic.TotalCurrentHarvestYearEconomicItemMargin = 0;
			}

			// The previous year is recomputed from previous quantity times yield, with the same
			// unit conversion and null-as-0 rule as the current total.
			var harvest = _cropEconomicItems
				.Sum(item => ((item.PreviousHarvestYearQuantity * item.PreviousHarvestYearRealizedYield) / _yieldUnitConversion) ?? 0);
			if (harvest != 0)
			{
				_cropEconomic.TotalPreviousHarvestYearEconomicItemMargin /= harvest;
			}
			else
			{
				_cropEconomic.TotalPreviousHarvestYearEconomicItemMargin = 0;
			}
		}

		#endregion Methods
	}
}
