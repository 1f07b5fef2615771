/*
 * Assigns fertilizing methods to plots and makes sure each plot carries a result for every
 * fertilizing element. Both FertiComputationPlots overloads first load stored results for plots
 * that have none (GetPlotResult), then run ComputePlotsFertiMethod, and then may refresh
 * fertilizing actions. ComputePlotsFertiMethod maps each plot's city to a department code and asks
 * the lazily built engine for one method per element, writing it into that element's PlotResult.
 * Plots are changed in place and then wrapped in a new PlotCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Common;
using Lanlavik.Diagnostics;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
	public class PlotFertiEngineHelperService
	{
		/// <summary>
		/// Created on the first read of CurrentFertiEngine and reused for the rest of this
		/// instance's life.
		/// </summary>
		private FertiEngineBase _fertiEngine;
		private readonly ISettingsService _settingsService;

		public PlotFertiEngineHelperService(ISettingsService settingsService)
		{
			_settingsService = settingsService;			
		}

		public PlotFertiEngineHelperService()
			: this(new SettingsService())
		{
		}

		public FertiEngineBase CurrentFertiEngine
		{
			get
			{
				// The debug setting is read only once, so changing it later has no effect on an
				// engine that already exists.
				if (_fertiEngine == null)
				{
					Boolean traceFertiEngine = false;
					BusinessResult result;
					String traceStr = _settingsService.GetDebugParamsSettingsValue("TRACE_FERTIENGINE", PVContextLevel.Primary, out result);
					// Tracing stays off when the lookup reports violations or the value is
					// anything other than exactly "1".
					if (!result.HasViolations())
						traceFertiEngine = traceStr.Equals("1");

					_fertiEngine = FertiFactory.GetEngine(traceFertiEngine);
				}
				return _fertiEngine;
			}
		}

		private FertiMethod GetFertiMethod(FertiMainFormulaParameters fertiMainFormulaParameters, Connect connect = null)
		{
			return CurrentFertiEngine.GetFertiMethod(fertiMainFormulaParameters, connect);
		}

		public PlotCollection ComputePlotsFertiMethod(IEnumerable<Plot> plots, Connect connect = null)
		{
			// Department codes are fetched in one call for the distinct city ids. If that call
			// fails or returns nothing, no plot is changed, but the plots are still returned.
			BusinessResult<Dictionary<String, String>> result = FertiHelperService.GetDprtCodes(new HashSet<String>(plots.Select(x => x.PlotDescription.CityId)), connect);
			if (result.IsSuccess && result.Value.IsNotNullOrEmpty())
			{
				foreach (Plot plotEntity in plots)
				{
					// Plots with no usable city id keep their current results.
					if (String.IsNullOrEmpty(plotEntity.PlotDescription.CityId) || String.Equals(plotEntity.PlotDescription.CityId, "00000000-0000-0000-0000-000000000000", StringComparison.Ordinal))
						continue;

					// Only arable land and grass plots get a method.
					if (plotEntity.PlotCrop.PVPlotKindId != (Int32)PvPlotKind.ArableLand && plotEntity.PlotCrop.PVPlotKindId != (Int32)PvPlotKind.Grass)
						continue;

					String dprtCode;
					// A city that is missing from the map leaves dprtCode null, and the parameters
					// are still built with it.
					result.Value.TryGetValue(plotEntity.PlotDescription.CityId, out dprtCode);
					FertiMainFormulaParameters fertiMainFormulaParameters = InitializeFertiMainFormulaParameters(plotEntity.PlotCrop.FertiCropId, plotEntity.PlotDescription.SoilKindId, dprtCode);
					// The same parameter object is reused, and only its element changes on each
					// pass.
					foreach (FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
					{
						fertiMainFormulaParameters.FertiElement = fertiElement;
						FertiMethod method = GetFertiMethod(fertiMainFormulaParameters, connect);

						PlotResult plotResult = FertilizingRule.GetPlotResult(fertiElement, plotEntity);
						if (fertiElement == FertiElements.Nitrogen)
						{
							// This is compared before MethodId is overwritten below, so it records
							// whether the nitrogen method differs from the stored one.
							plotResult.HasMethodChanged = plotResult.FertiMethodId != method.MethodId;
							// Eviter les méthodes non existantes (dégradation du paquet RefFerti)
							if (GuidHelper.IsNullOrEmpty(plotEntity.PlotCrop.CropId) && method.MethodCode.IsNotNullOrEmpty())
							{
								TraceEventParameters p = new TraceEventParameters();
								p.SetProperty("PlotId", plotEntity.Id.ToString());
								p.SetProperty("CallStack", CommonRule.GetPVCallStack());
								p.SetProperty("MethodN", method.MethodCode);
								Trace.TrackEvent("PlotFertiEngineHelperService.ComputePlotFertiMethod", p);
								// Skips the assignment below for nitrogen only, so a plot without
								// a crop keeps its old nitrogen method fields while the event is
								// traced.
								continue;
							}
						}
						plotResult.FertiMethodId = method.MethodId;
						plotResult.MainFormulaCode = method.MainFormulaCode;
						plotResult.MethodCode = method.MethodCode;
					}
				}
			}
			return new PlotCollection(plots);
		}

		/// <summary>
		/// Looks up a single city's department code and calls the engine without a connection.
		/// Returns null if the lookup fails.
		/// </summary>
		public FertiMethod GetFertiMethod(FertiElements fertiElement, Guid? fertiCropId, Guid? soilKindId, String cityId)
		{
			BusinessResult<String> bResult = FertiHelperService.GetDprtCode(cityId);
			if (bResult.IsSuccess)
			{
				FertiMainFormulaParameters fertiMainFormulaParameters = InitializeFertiMainFormulaParameters(fertiCropId, soilKindId, bResult.Value);
				fertiMainFormulaParameters.FertiElement = fertiElement;
				return GetFertiMethod(fertiMainFormulaParameters);
			}
			return null;
		}

		/// <summary>
		/// A missing crop id becomes Guid.Empty, while the soil kind stays nullable.
		/// </summary>
		private static FertiMainFormulaParameters InitializeFertiMainFormulaParameters(Guid? fertiCropId, Guid? soilKindId, String dprtCode)
		{
			return new FertiMainFormulaParameters
			{
				FertiCropId = fertiCropId.HasValue ? fertiCropId.Value : Guid.Empty,
				SoilKindId = soilKindId,
				Department = dprtCode,
			};
		}

		public BusinessResult<PlotCollection> FertiComputationPlots(Dictionary<Guid, Plot> plotRef, List<Plot> plots, Connect conn)
		{
			BusinessResult<PlotCollection> result = new BusinessResult<PlotCollection>();
			result.Value = new PlotCollection();
			// Only plots with no result attached are loaded, so results already in memory are not
			// replaced.
			result.Merge(GetPlotResult(plots.Where(item => !FertilizingRule.HasPlotResult(item)).ToList(), conn));
			if (!result.IsSuccess)
				return result;
			// Methods and actions use separate selections from FertilizingRule. Only plots picked
			// for method computation end up in Value.
			IEnumerable<Plot> plotsForComputation = FertilizingRule.GetPlotsForFertiComputation(plotRef, plots);
			if (plotsForComputation.Any())
			{
				PlotCollection computedPlots = ComputePlotsFertiMethod(plotsForComputation, conn);
				result.Value.AddRange(computedPlots);
			}
			
			IEnumerable<Plot> plotsForFertiActionComputation = FertilizingRule.GetPlotsForFertiActionComputation(plotRef, plots);
			if (plotsForFertiActionComputation.Any())
			{
				result.Merge(ComputeActionFromPlots(plotsForFertiActionComputation));
			}
			return result;
		}

		public BusinessResult<PlotCollection> FertiComputationPlots(PlotCollection plots, Boolean computeActions, Connect connect)
		{
			BusinessResult<PlotCollection> result = new BusinessResult<PlotCollection>();
			result.Value = new PlotCollection();
			BusinessResult plotResult = GetPlotResult(plots.Where(item => !FertilizingRule.HasPlotResult(item)).ToList(), connect);
			result.Merge(plotResult);
			if (!result.IsSuccess)
				return result;
			// Unlike the other overload, every plot gets its method recomputed.
			PlotCollection computedPlots = ComputePlotsFertiMethod(plots, connect);
			result.Value.AddRange(computedPlots);

			if (computeActions)
			{
				result.Merge(ComputeActionFromPlots(plots));
			}
			return result;
		}

		public static BusinessResult ComputeActionFromPlots(IEnumerable<Plot> plots)
		{
			// Empty input returns an empty result without creating a FertiService.
			if (!plots.Any())
				return new BusinessResult();
			BusinessResult businessResult;
			// Actions of every status are updated, and the outcome comes back only through the out
			// parameter.
			new FertiService().UpdateFertilizingActions(new PlotCollection(plots), null, ActionStatuses.All, out businessResult);
			return businessResult;
		}

		public static BusinessResult GetPlotResult(IList<Plot> plots, Connect connect)
		{
			BusinessResult result = new BusinessResult();
			if (!plots.Any())
				return result;
			// All stored results are loaded in one call, and any errors are recorded in result.
			var plotResults = FertiService.LoadPlotResults(plots.Select(x => x.Id), false, connect, result);
			if (!result.IsSuccess)
				return result;

			for (int i = 0; i < plots.Count; i++)
			{
				Plot p = plots[i];
				if (plotResults.TryGetValue(p.Id, out PlotResultCollection plotResultCollection))
				{
					foreach (PlotResult plotResult in plotResultCollection)
					{
						FertilizingRule.SetPlotResult(plotResult.FertiElement, p, plotResult);
					}
				}
				// Any element still lacking a result after loading gets an initial one, so a
				// successful call leaves every plot with a result for each element.
				foreach (FertiElements element in FertilizingHelper.GetAllFertiElements())
				{
					if (FertilizingRule.GetPlotResult(element, p) == null)
					{
						FertilizingRule.SetPlotResult(element, p, FertilizingRule.InitPlotResult(element, p));
					}
				}
			}
			return result;
		}
	}
}
