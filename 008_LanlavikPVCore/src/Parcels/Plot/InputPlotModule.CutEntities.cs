/*
 * Splits plots into pieces and supports printing and filtering of the plot list. CanCutGeo
 * validates the selection before a cut, and the two GetCutEntity overloads deep-copy the source
 * plot and scale its surfaces by a prorata coefficient. AfterCreatingCutViews then resets identity
 * and traceability fields on the new views, assigns their rights, and cuts the linked non-main
 * plots through CutLinkedCSCI. Those extra views are inserted into CutViews before map ordering
 * and the spreading-surface and planting updates, so this order of calls matters. The
 * _cuttedSecondaryPlots map is cleared at the start of CutLinkedCSCI and filled by GetCutEntity
 * for each Secondaire source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Module InputPlot
	/// </summary>
	public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>
	{
		#region Action Cut 

		public override void CanCutGeo(BusinessResult businessResult)
		{
			// The base checks run first, and any violation they raise ends validation before the
			// plot rule is evaluated.
			base.CanCutGeo(businessResult);
			if (businessResult.HasViolations())
			{ 
				return;
			}

			// vérification de la règle
            List<FunctionPV> functions = new List<FunctionPV>();
			// The function with id "183" is passed to the rule only when FunctionManager returns
			// it as a FunctionPV; otherwise the rule runs with an empty function list.
			FunctionPV function = FunctionManager.Instance.GetFunction("183") as FunctionPV;
			if (function != null)
				functions.Add(function);
			// Only the updating entity of the current item is checked by the rule. If it fails, a
			// generic error is added and the rule's own violations are merged after it.
			BusinessResult result = new PlotRule().CheckPlot(CurrentItems.CurrentItem.UpdatingEntity, functions, false);
			if (result.HasViolations())
			{
				businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputPlotForm.CutImpossibleHasError");
				businessResult.Merge(result);
				return;
			}

			// Each selected view is checked in turn, and validation stops at the first violation
			// found.
			for (int i = 0; i < this.CurrentItems.Where(item => item.IsSelected).Count(); i++)
			{
				PlotView view = this.CurrentItems.Where(item => item.IsSelected).ElementAt(i);
				if (view.PlotCrop.PVPlotKind == PVPlotKinds.VigneSupport || view.PlotCrop.PVPlotKind == PVPlotKinds.Support)
				{
					businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Critical, "Core.Parcels.Plot.InputPlotForm.CutImpossible");
					return;
				}
				
				// A main plot with no geometry cannot be cut while any non-main plot in
				// CurrentItems that points to it as main plot has a geometry.
				if (view.PlotCrop.PVPlotKind == PVPlotKinds.Principale && view.MapObjectId == Guid.Empty && this.CurrentItems.Any(plot => plot.PlotCrop.MainPlotId == view.Id && plot.PlotCrop.PVPlotKind != PVPlotKinds.Principale && plot.MapObjectId != Guid.Empty))
				{
					businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Critical, "Core.Parcels.Plot.InputPlotForm.CutImpossibleSecondaryHasGeo");
					return;
				}

                // A failed service call is merged as-is. A successful call whose value is true
                // means the plot is used in a harvest invoice movement, which blocks the cut.
                var businessResultInvoiceHarvestMovement = ServiceProviderHelper<IInputPlotService>.Instance.CheckPlotUsedInInvoiceHarvestMovement(view.Id);
                if (businessResultInvoiceHarvestMovement.IsSuccess)
                {
                    if (businessResultInvoiceHarvestMovement.Value)
                    {
                        businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, "Core.Parcels.Plot.InputPlotForm.CutImpossiblePlotHasHarvestInvoiceMovement");
                        return;
                    }
                }
                else
                {
                    businessResult.Merge(businessResultInvoiceHarvestMovement);
                    return;
                }
			}
		}

        /// <summary>
        /// Scales the copy by the share of the original planned surface that the piece's geometry
        /// covers. Example: an area of 5000 with Conversion 10000 and PlanSurface 1 gives 5000 /
        /// 10000 / 1 = 0.5.
        /// </summary>
        protected override Lanlavik.PV.Common.Parcels.Plot.Plot GetCutEntity(GeoObject mapObject, Lanlavik.PV.Common.Parcels.Plot.Plot cuttingEntity)
        {
            // The coefficient stays 1, leaving surfaces unscaled, when the planned surface or the
            // unit conversion is not positive.
            double coefProrata = 1;
            if (cuttingEntity.PlotSurfaces.PlanSurface > decimal.Zero && this.SurfaceLookupUnit.Conversion > decimal.Zero)
            {
                coefProrata = mapObject.Geometry.Area() / (double)this.SurfaceLookupUnit.Conversion / (double)cuttingEntity.PlotSurfaces.PlanSurface.Value;
            }

            var cuttedPlot = GetCutEntity(cuttingEntity, coefProrata);

            //si la configuration est définie en ha, on met la surface plan sur la base de la geometrie
            if (this.SurfaceLookupUnit.Conversion > decimal.Zero)
            {
                // The planned surface is replaced by the piece's own converted area, which is 0.5
                // in the example above, instead of a prorated value.
                cuttedPlot.PlotSurfaces.PlanSurface = (decimal)mapObject.Geometry.Area() / this.SurfaceLookupUnit.Conversion;
            }

            // The new plot is bound to the given map object, so every geometric piece keeps its
            // own geometry.
            cuttedPlot.MapObjectId = mapObject.Id;
            return cuttedPlot;
        }

		/// <summary>
		/// Builds one piece as a deep copy with a new Id and SupportId, and multiplies the surface
		/// and each SPE and ZNT spreading surface by coefProrata. A coefficient of 0.4 turns a
		/// surface of 10 into 4. A null Surface stays null under the lifted multiplication.
		/// </summary>
		protected override Lanlavik.PV.Common.Parcels.Plot.Plot GetCutEntity(Lanlavik.PV.Common.Parcels.Plot.Plot cuttingEntity, double coefProrata)
		{
			var cuttedPlot = CloneableManager.DeepCopy(cuttingEntity);
			cuttedPlot.Id = Guid.NewGuid();
			// When the source is its own main plot, the copy becomes its own main plot too;
			// otherwise it keeps pointing at the source's main plot.
			if (cuttingEntity.Id == cuttingEntity.PlotCrop.MainPlotId)
			{
				cuttedPlot.PlotCrop.MainPlotId = cuttedPlot.Id;
			}
			cuttedPlot.PlotDescription.SupportId = Guid.NewGuid();
			cuttedPlot.PlotDescription.ExternalId = string.Empty; // must be unique, pb of SQL export
			cuttedPlot.PlotSurfaces.Surface *= +(decimal)coefProrata;
			// The ZNT flag is reset because the copied surfaces were scaled and no longer match
			// any earlier computation.
			cuttedPlot.PlotSurfaces.ZNTComputedWithSnas = false;
			foreach (var spescp in cuttedPlot.PlotSurfaces.PlotSPESpreadingSurfaces)
			{
				spescp.SpreadingSurface *= +(decimal)coefProrata;
			}

			foreach (var zntScp in cuttedPlot.PlotSurfaces.PlotZNTSpreadingSurfaces)
			{
				zntScp.SpreadingSurface *= +(decimal)coefProrata;
			}

			if (!IsValidCropDestination(cuttedPlot))
			{
				cuttedPlot.PlotCrop.CropDestinationId = null;
			}
			// Cadastral plots are not carried over to the piece.
			cuttedPlot.PlotCadastralPlots = new PlotCadastralPlotCollection();

			// The kind id is compared with the integer data value of Secondaire. The new Id is
			// appended to the list for the source Id, so repeated cuts of the same source
			// accumulate in one entry.
			if (cuttingEntity.PlotCrop.PVPlotKindId == int.Parse(EnumHelper.GetDataValue(PVPlotKinds.Secondaire), CultureInfo.CurrentCulture))
			{
				if (!_cuttedSecondaryPlots.ContainsKey(cuttingEntity.Id))
				{
					_cuttedSecondaryPlots.Add(cuttingEntity.Id, new List<Guid> { cuttedPlot.Id });
				}
				else
				{
					_cuttedSecondaryPlots[cuttingEntity.Id].Add(cuttedPlot.Id);
				}
			}

			// The copy drops the MileosPlotId that it would otherwise share with its source.
			if (cuttedPlot.PlotMileos != null && cuttedPlot.PlotMileos.MileosPlotId.HasValue)
			{
				cuttedPlot.PlotMileos.MileosPlotId = null;
			}

			return cuttedPlot;
		}

		/// <summary>
		/// Each cut view is edited in place: its EDI and traceability codes are emptied, and it is
		/// linked to CuttingView as its parent through the cutting view's Id and unchanged EDI
		/// code.
		/// </summary>
		protected override void AfterCreatingCutViews()
		{
			foreach (var cutView in CutViews)
			{
				cutView.PlotDescription.BeginEdit();
				cutView.PlotDescription.EDICode = string.Empty;
				cutView.PlotDescription.TraceabilityCode = string.Empty;
				cutView.SetValueWithoutEdit<PlotView, PlotCadastralPlot, PlotCadastralPlotView, ListView<PlotCadastralPlotView>>(PlotView.PlotCadastralPlotsProperty, new PlotCadastralPlotCollection());
				cutView.PlotDescription.ParentPlotId = CuttingView.Id;
				cutView.PlotDescription.ParentPlotCode = CuttingView.PlotDescription.EDICode;

				// Tree counts are cleared, while parcel number, N, P and custom yield are taken
				// from the cutting view's PlotPER.
				if (cutView.PlotPER != null)
				{
					cutView.PlotPER.BeginEdit();
					cutView.PlotPER.FruitTreeHighStalkNumber = null;
					cutView.PlotPER.IsolatedTreeNumber = null;
					cutView.PlotPER.ParcelNumber = CuttingView.PlotPER.ParcelNumber;
					cutView.PlotPER.N = CuttingView.PlotPER.N;
					cutView.PlotPER.P = CuttingView.PlotPER.P;
					cutView.PlotPER.CustomYield = CuttingView.PlotPER.CustomYield;
				}

				// Caractéristiques
				if (cutView.DataCharacteristics.IsNotNullOrEmpty())
				{
					IList<DataCharacteristic> list = new List<DataCharacteristic>(); 
					// Characteristic entities are re-pointed to the piece's Id before the list is
					// set back, so they no longer reference the source plot.
					foreach (var dcv in cutView.DataCharacteristics)
					{
						var dc = dcv.Entity;
						dc.DataId = cutView.Id;
						list.Add(dc);
					}
					cutView.SetValueWithoutEdit<PlotView, Lanlavik.PV.Common.Characteristic.DataCharacteristic, Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView, ListView<Lanlavik.PV.Core.Characteristic.InputCharacteristic.DataCharacteristicView>>(PlotView.DataCharacteristicsProperty, list);
				}
				cutView.PlotSurfaces.BeginEdit();
				cutView.PlotSurfaces.PlotSurfaceUnit = CuttingView.PlotSurfaces.PlotSurfaceUnit;
				cutView.PlotSurfaces.PlotSurfaceUnitDecimalNumber = CuttingView.PlotSurfaces.PlotSurfaceUnitDecimalNumber;

				// Planted grapes are cleared, and the EndEdit on the next line closes the edit
				// opened on the view.
				cutView.SetValueWithoutEdit<PlotView, PlantedGrape, PlantedGrapeView, ListView<PlantedGrapeView>>(PlotView.PlantedGrapesProperty, null);
				((Lanlavik.Data.OwnedEditableObjectBase)cutView).EndEdit();
			}

			// If every cut view is Secondaire, all views get List rights. This includes an empty
			// CutViews, where both counts are 0. Otherwise Principale views get Modification and
			// all others get Forbidden.
			if (CutViews.Count(cutView => cutView.PlotCrop.PVPlotKind == PVPlotKinds.Secondaire) == CutViews.Count)
			{
				foreach (var cutView in CutViews)
				{
                    cutView.CutPlotOverrideRightType = RightType.List;
				}
			}
			else
			{
				foreach (var cutView in CutViews)
				{
					if (cutView.PlotCrop.PVPlotKind == PVPlotKinds.Principale)
					{
                        cutView.CutPlotOverrideRightType = RightType.Modification;
					}
                    else { cutView.CutPlotOverrideRightType = RightType.Forbidden; }
				}
			}

			// Must run before map ordering and the Cutted notifications, because it inserts the
			// new non-main views into CutViews.
			CutLinkedCSCI();

			OrderMapObjectAfterCut();

			_speSpreadingSurface.Cutted(CutViews);
			_zntSpreadingSurface.Cutted(CutViews);
			PlantingPlotOperations.Cutted(CutViews);
			base.AfterCreatingCutViews();
		}

		private void OrderMapObjectAfterCut()
		{
			// OrderPlotMapObjects is called once per non-trace view, so a main plot id shared by
			// several views is ordered several times.
			foreach (var plotView in CutViews.Where(item => !item.IsTrace))
			{
				OrderPlotMapObjects(plotView.PlotCrop.MainPlotId);
			}
		}

		private void CutLinkedCSCI()
		{
			// Only a non-trace main plot carries linked plots to cut along with it.
			if (CuttingView.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Principale ||
				CuttingView.IsTrace)
			{
				return;
			}

			var secondaryPlotViews = CurrentItems.Where(plot => plot.PlotCrop.MainPlotId == CuttingView.Id && plot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Principale).ToList();
			// CutViews is copied because the loop below inserts into it. The surface totals are
			// computed before any linked plot is removed from CurrentItems.
			List<PlotView> plotViews = new List<PlotView>(CutViews);
			_cuttedSecondaryPlots.Clear();

			if(secondaryPlotViews.Any())
			{
				CalculateCutSecondarySurface();

				// on calcule la surface prévue pour les csci secondaire
				CalculateCutSecondarySurfacePlan();
			}

			foreach (var curPlotView in secondaryPlotViews)
			{
				// Every linked plot is cut once for each piece of the main plot.
				foreach (PlotView cutPlotView in plotViews)
				{
					Lanlavik.PV.Common.Parcels.Plot.Plot cutedSecondaryPlot = null;
					if (curPlotView.PlotCrop.PVPlotKind == PVPlotKinds.VigneSupport)
					{
						// VigneSupport plots follow the piece's share of the cutting surface: a
						// piece of 4 from 10 gives 0.4. They fall back to 0.5 when the cutting
						// surface is not positive.
						double coeffProrata = 0.5;
						if (CuttingView.PlotSurfaces.Surface > decimal.Zero)
						{
							coeffProrata = (double)cutPlotView.PlotSurfaces.Surface.Value / (double)CuttingView.PlotSurfaces.Surface.Value;
						}
						cutedSecondaryPlot = GetCutEntity(curPlotView.Entity, coeffProrata);
					}
					else if (IsMapMode && !curPlotView.MapObjectId.IsNullOrEmpty())
					{
						// The piece's geometry gets a fresh Id, which GetCutEntity later stores as
						// the new plot's MapObjectId.
						var cuttingSecondaryGeo = ToolManager.IO.GetGeometry(this.MapCategorySheetView.SheetId, cutPlotView.MapObjectId);
						cuttingSecondaryGeo.Id = Guid.NewGuid();
						var cuttedGeo = UIMapHelper.GetGeometry(curPlotView.MapObjectId, this.MapCategorySheetView.SheetId, this.PVMapEngine);

						if (cuttedGeo != null)
						{
							if (cuttingSecondaryGeo.Geometry.Intersects(cuttedGeo.Geometry))
							{
								var intersection = cuttingSecondaryGeo.Geometry.Intersection(cuttedGeo.Geometry);
								// Only a Polygon intersection produces a plot, so for other
								// intersection results this pair yields no cut.
								if (intersection is Polygon)
								{
									cuttingSecondaryGeo.Geometry = intersection;
									ToolManager.IO.LoadGeometry(this.MapCategorySheetView.SheetId, cuttingSecondaryGeo);
									cutedSecondaryPlot = GetCutEntity(cuttingSecondaryGeo, curPlotView.Entity);
								}
							}
						}
					}
					else
					{
						// on calcule au prorata a 50% si la parcelle n'est pas cartographiée
						cutedSecondaryPlot = GetCutEntity(curPlotView.Entity, 0.5);
					}

					
					if (cutedSecondaryPlot != null)
					{
						cutedSecondaryPlot.PlotDescription.EDICode = "";
						// The new plot is attached to the piece instead of the original main plot,
						// and its EDI code is emptied.
						cutedSecondaryPlot.PlotCrop.MainPlotId = cutPlotView.Id;
						var pv = AddEntity(cutedSecondaryPlot);
						InitIsVisibleInMaster(pv);
						pv.PlotSurfaces.PlotSurfaceUnit = curPlotView.PlotSurfaces.PlotSurfaceUnit;
						pv.PlotSurfaces.PlotSurfaceUnitDecimalNumber = curPlotView.PlotSurfaces.PlotSurfaceUnitDecimalNumber;
						// A plot hidden in the master list also has its map object hidden on the
						// sheet.
						if (!pv.IsVisibleInMaster && !pv.MapObjectId.IsNullOrEmpty())
						{
							ToolManager.IO.SetVisible(this.MapCategorySheetView.SheetId, new List<Guid> { pv.MapObjectId }, false);
						}
						// VigneSupport pieces are kept in CurrentItems but hidden and left out of
						// CutViews. Other pieces are inserted right after the piece they belong
						// to.
						if (pv.PlotCrop.PVPlotKind == PVPlotKinds.VigneSupport)
						{
							pv.IsVisibleInMaster = false;
						}
						if (pv != null && pv.PlotCrop.PVPlotKind != PVPlotKinds.VigneSupport)
						{
							CutViews.Insert(CutViews.IndexOf(cutPlotView) + 1, pv);
						}
					}
				}
				// The original linked plot is removed once all its pieces exist.
				CurrentItems.Remove(curPlotView);
			}
		}
		
		/// <summary>
		/// Wraps the plot in a view through the adapter factory and adds it to CurrentItems; it
		/// returns null when the adapter is not a PlotView.
		/// </summary>
		private PlotView AddEntity(Lanlavik.PV.Common.Parcels.Plot.Plot plot)
		{
			IEditableAdapter plotViewTmp = base.AdapterFactory.GetAdapter(plot, CurrentItems);
			// on cast et ajoute dans CurrentItems
			if (plotViewTmp is PlotView)
			{
				this.CurrentItems.Add((PlotView)plotViewTmp);
				return (PlotView)plotViewTmp;
			}
			return null;
		}

		/// <summary>
		/// Calcule la surface prevue des csci secondaires
		/// </summary>
		public void CalculateCutSecondarySurfacePlan()
		{
			// Sums ConvertedPlanSurface times the unit's Conversion for Secondaire plots of the
			// cutting main plot that have a planned surface. Example: 0.3 with Conversion 10000
			// adds 3000. The total is 0 when the cutting view is not Principale.
			decimal surfacePlan = 0;

			if (CuttingView.PlotCrop.PVPlotKind == PVPlotKinds.Principale)
			{
				foreach (var plot in this.CurrentItems.Where(plot => plot.PlotCrop.MainPlotId == CuttingView.Id &&
				plot.PlotCrop.PVPlotKind == PVPlotKinds.Secondaire))
				{
					if (plot.PlotSurfaces.PlanSurface.HasValue)
					{
						LookupUnit lu = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plot.PlotSurfaces.SurfaceUnitId);
						surfacePlan = surfacePlan + (plot.PlotSurfaces.ConvertedPlanSurface.Value * lu.Conversion);
					}
				}
			}

			this.CutSecondarySurfacePlan = surfacePlan;
		}

		/// <summary>
		/// Calcule les csci secondaire a découpe
		/// </summary>
		public void CalculateCutSecondarySurface()
		{
			// Stores the summed converted surfaces of the Secondaire plots in CutSecondarySurface,
			// and resets it to 0 when the cutting view is not a main plot.
			decimal surface = 0;

			if (CuttingView.PlotCrop.PVPlotKind == PVPlotKinds.Principale)
			{
				foreach (var plot in this.CurrentItems.Where(plot => plot.PlotCrop.MainPlotId == CuttingView.Id &&
				plot.PlotCrop.PVPlotKind == PVPlotKinds.Secondaire))
				{
					LookupUnit lu = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plot.PlotSurfaces.SurfaceUnitId);
					// Unlike the planned total, plots with no converted surface are not skipped;
					// they count as zero.
					surface = surface + (plot.PlotSurfaces.ConvertedSurface.GetValueOrDefault() * lu.Conversion);
				}
			}

			this.CutSecondarySurface = surface;
		}

		#endregion

		#region Button Print

		[DependOn("IsMapMode")]
		public static RightType PlotListPrintingRight
		{
			get
			{
				if (FunctionManager.Instance.GetFunction("114").RightType != RightType.Forbidden)
				{
					return RightType.Forbidden;
				}

				return RightType.Modification;
			}
		}

		/// <summary>
		/// Mirrors the right of function "114" directly, and is re-evaluated when IsMapMode
		/// changes.
		/// </summary>
		[DependOn("IsMapMode")]
		public static RightType PlotPrintDropDownRight => FunctionManager.Instance.GetFunction("114").RightType;

		/// <summary>
		/// Uses the selected items when there are any, otherwise all current items, and keeps only
		/// those visible in the master list and not traces. With onlyWithGeometry, items without a
		/// map object are also dropped.
		/// </summary>
		public List<Guid> PrintingSelectedIds(bool onlyWithGeometry)
		{
			var items = CurrentItems as IEnumerable<Lanlavik.PV.Core.Parcels.Plot.InputPlot.PlotView>;
			if (CurrentItems.SelectedItems.Count != 0)
			{
				items = CurrentItems.SelectedItems;
			}

			items = items.Where(item => item.IsVisibleInMaster && !item.IsTrace);

			if (onlyWithGeometry)
			{
				items = items.Where(item => item.MapObjectId != Guid.Empty);
			}

			return items.Select(item => item.Id).ToList();
		}

		#endregion

		public string DateFilterLabel
		{
			get => GetValue(DateFilterLabelProperty);
			set => SetValue(DateFilterLabelProperty, value);
		}

		public bool HasToManyItems
		{
			get => GetValue(HasToManyItemsProperty);
			set => SetValue(HasToManyItemsProperty, value);
		}

		public PlotFilter PlotFilter
		{
			// Reads and writes the filter module's current entity; the cast throws if
			// BusinessFilterModule is not a PlotBusinessFilterModule.
			get => ((PlotBusinessFilterModule)BusinessFilterModule).CurrentEntity;
			set => ((PlotBusinessFilterModule)BusinessFilterModule).CurrentEntity = value;
		}

		public override bool HasBusinessFilterApplied
		{
			// The getter ignores the base value and is true when the plot filter is not empty or a
			// secondary sheet filter is applied, while the setter only updates the base.
			get => !PlotFilter.IsEmpty() || HasSecondarySheetBusinessFilterApplied;
			set => base.HasBusinessFilterApplied = value;
		}

        public override FilterBase GetBusinessFilter()
        {
            // Returns the same entity that PlotFilter exposes.
            return PlotFilter;
        }
  }
}
