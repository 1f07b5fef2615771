using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;

using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlot
{
	/// <summary>
	/// Calcul des ParcelInfoLevel a partir d'un parcel
	/// </summary>
	public class PlotInfoLevelsCalculator
	{
		IEnumerable<PlotView> _plotsToTest;
		List<Guid> _modifiedMapObjectIds;

		#region Constructors

		/// <summary>
		/// Initialise une nouvelle instance de la classe <see cref="PlotInfoLevelsCalculator"/>
		/// </summary>
		/// <param name="plotsToTest">The plots to test.</param>
		/// <param name="modifiedMapObjectIds">The modified map objects IDs.</param>
		public PlotInfoLevelsCalculator(IEnumerable<PlotView> plotsToTest, List<Guid> modifiedMapObjectIds)
		{
			_plotsToTest = plotsToTest;
			_modifiedMapObjectIds = modifiedMapObjectIds;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Calc parcel info level from a parcelView accord
		/// </summary>
		/// <returns>InfoLevel from the parcelView</returns>
		public PlotInfoLevels CalculatePlotInfoLevels()
		{
			// Starts with no flags; with no modified map objects and no plots the result stays 0.
			PlotInfoLevels result = 0;

			// Any modified map object marks both the general data and the area as changed, even
			// when no plot view reports a change.
			if(!EnumerableHelper.IsNullOrEmpty(_modifiedMapObjectIds))
			{
				result |= PlotInfoLevels.GenericPlot;
				result |= PlotInfoLevels.Surface;
			}

			// Flags from all plots are merged, so the result says which kinds of data changed
			// somewhere, not which plot changed.
			foreach(PlotView plot in _plotsToTest)
			{
				// Every getter returns 0 when its part is unchanged, so OR-ing them all only adds
				// flags; the order of the calls does not affect the result.
				result |= GetPlotInfoLevelsIfModified(plot)
						| GetPlotInfoLevelsSurface(plot)
						| GetPlotInfoLevelsCrop(plot.PlotCrop)
						| GetPlotInfoLevelsHistory(plot.PlotHistory)
						| GetPlotInfoLevelsCadastralPlot(plot.PlotCadastralPlots)
						| GetPlotInfoLevelsPAC(plot.PlotPAC)
						| GetPlotInfoLevelsPER(plot.PlotPER)
						| GetPlotInfoLevelsCuaderno(plot.CuadernoPlot)
						| GetPlotInfoLevelsYieldHistory(plot.PlotCrop.YieldHistory)
                        | GetPlotInfoLevelsFertiMileos(plot)
						| GetPlotInfoLevelsMileos(plot.PlotMileos)
						| GetPlotInfoLevelsCharacteristics(plot.DataCharacteristics)
						| GetPlotInfoLevelsCropCycle(plot.CropCycle)
						| GetPlotInfoLevelsTracabilityValidation(plot.TracabilityValidation)
						| GetPlotInfoLevelsPlotPtAnalysis(plot.PlotPtAnalysis)
						;
			}
			return result;
		}

		/// <summary>
		/// Get infolevel of a plot from a PlotView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsIfModified(PlotView plot)
		{
			// PlotDescription, PlotCrop and PlotSurfaces are read without null checks, so they
			// must never be null; the other parts are optional and an absent part counts as
			// unchanged.
			if(plot.PlotDescription.IsModifying ||
				plot.PlotDescription.IsModified ||
				plot.PlotCrop.IsModifying ||
				plot.PlotCrop.IsModified ||
				plot.PlotSurfaces.IsModifying ||
				plot.PlotSurfaces.IsModified ||
				(plot.PlotSpecifications?.IsModifying ?? false) ||
				(plot.PlotSpecifications?.IsModified ?? false) ||
				(plot.PlotHistory != null && (plot.PlotHistory.IsModifying || plot.PlotHistory.IsModified)) ||
				(plot.PlotCadastralPlots != null && (plot.PlotCadastralPlots.IsModifying || plot.PlotCadastralPlots.IsModified)) ||
				(plot.PlotPAC != null && (plot.PlotPAC.IsModifying || plot.PlotPAC.IsModified)) ||
				(plot.PlotPER != null && (plot.PlotPER.IsModifying || plot.PlotPER.IsModified)) ||
				(plot.PlantedGrapes != null && (plot.PlantedGrapes.IsModifying || plot.PlantedGrapes.IsModified)) ||
				(plot.PlotSpecifications != null && (plot.PlotSpecifications.IsModifying || plot.PlotSpecifications.IsModified))||
                (plot.IntraPlotDataCategories != null && (plot.IntraPlotDataCategories.IsModifying || plot.IntraPlotDataCategories.IsModified)) ||
                (plot.PlotFertiData != null && (plot.PlotFertiData.IsModifying || plot.PlotFertiData.IsModified))
                )
			{
				// Every tracked part reports only the general flag here; the specific flags come
				// from the other getters.
				return PlotInfoLevels.GenericPlot;
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of surface from a parcelView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsSurface(PlotView plot)
		{
			// A change to the manure deposit or to the specifications also flags the area, even
			// though neither is a surface view; for specifications only IsModified counts here,
			// not IsModifying.
			if(plot.PlotSurfaces.IsModifying || plot.PlotSurfaces.IsModified ||
				(plot.ManureDeposit?.IsModified ?? false) || (plot.PlotSpecifications != null && plot.PlotSpecifications.IsModified)
				)
			{
				return PlotInfoLevels.Surface;
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of crop from a parcelCropView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsCrop(PlotCropView plotCrop)
		{
			// The crop view is read directly, so a null crop would throw here.
			if(plotCrop.IsModifying || plotCrop.IsModified)
			{
				return PlotInfoLevels.Crop;
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of History from a parcelHistoryView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsHistory(PlotHistoryView plotHistory)
		{
			if(plotHistory != null)
			{
				if(plotHistory.IsModifying || plotHistory.IsModified)
				{
					return PlotInfoLevels.History;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of cadastral plot from a parcelCadastralPlots
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsCadastralPlot(ListView<PlotCadastralPlotView> plotCadastralPlots)
		{
			if(plotCadastralPlots != null)
			{
				if(plotCadastralPlots.IsModifying || plotCadastralPlots.IsModified
					|| plotCadastralPlots.Any(item => item.IsModified || item.IsModifying))
				{
					return PlotInfoLevels.CadastralPlots;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of PAC from a PlotPACView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsPAC(PlotPACView plotPAC)
		{
			if(plotPAC != null)
			{
				if(plotPAC.IsModifying || plotPAC.IsModified)
				{
					return PlotInfoLevels.PAC;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of a Plot from a PlotPERView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsPER(PlotPERView plotPER)
		{
			if(plotPER != null)
			{
				if(plotPER.IsModifying || plotPER.IsModified)
				{
					return PlotInfoLevels.PER;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of a Plot from a  CuadernoPlotView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsCuaderno(CuadernoPlotView cuadernoPlot)
		{
			if(cuadernoPlot != null)
			{
				if(cuadernoPlot.IsModifying || cuadernoPlot.IsModified)
				{
					return PlotInfoLevels.Cuaderno;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of YieldHistory from a parcelYieldHistoryView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsYieldHistory(PlotYieldHistoryView yieldHistory)
		{
			if(yieldHistory != null)
			{
				if(yieldHistory.IsModifying || yieldHistory.IsModified)
				{
					return PlotInfoLevels.YieldHistory;
				}
			}

			return 0;
		}

        /// <summary>
		/// Gets the type of information detail for fertiMileos.
		/// </summary>
		/// <param name="plot">The plot.</param>
		public static PlotInfoLevels GetPlotInfoLevelsFertiMileos(PlotView plot)
        {
            // A description or crop change flags both fertilisation and Mileos data, because those
            // are derived from the plot's description and crop. For example, editing the crop
            // alone returns PlotFertiMileos | Mileos | Crop | GenericPlot from the combined
            // calculation.
            if (plot.PlotDescription.IsModifying ||
                plot.PlotDescription.IsModified ||
                plot.PlotCrop.IsModifying ||
                plot.PlotCrop.IsModified)
            {
                return PlotInfoLevels.PlotFertiMileos | PlotInfoLevels.Mileos;
            }

            return 0;
        }

		/// <summary>
		/// Get infolevel of a parcel from PlotMileosView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsMileos(PlotMileosView plotMileos)
		{
			if(plotMileos != null)
			{
				if(plotMileos.IsModifying || plotMileos.IsModified)
				{
					return PlotInfoLevels.Mileos;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of a parcel from a list of DataCharacteristicView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsCharacteristics(ListView<DataCharacteristicView> dataCharacteristics)
		{
			if(dataCharacteristics != null)
			{
				// Only the list's own state is checked, unlike the cadastral parcels, so an edit
				// that only touches an item inside the list is not reported here.
				if(dataCharacteristics.IsModifying || dataCharacteristics.IsModified)
				{
					return PlotInfoLevels.DataCharacteristics;
				}
			}

			return 0;
		}
        
		/// <summary>
		/// Get infolevel of CropCycle from a parcelCropCycleView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsCropCycle(CropCycleView cropCycle)
		{
			if(cropCycle != null)
			{
				if(cropCycle.IsModifying || cropCycle.IsModified)
				{
					// A crop cycle change is reported under the associated crops cycle flag.
					return PlotInfoLevels.AssociatedCropsCycle;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of TracabilityValidation from a TracabilityValidationView
		/// </summary>
		public static PlotInfoLevels GetPlotInfoLevelsTracabilityValidation(TracabilityValidationView tracabilityValidation)
		{
			if(tracabilityValidation != null)
			{
				if(tracabilityValidation.IsModifying || tracabilityValidation.IsModified)
				{
					return PlotInfoLevels.TracabilityValidationPlot;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get infolevel of TestAnalysis from a PlotPtAnalysisView
		/// </summary>
		private static PlotInfoLevels GetPlotInfoLevelsPlotPtAnalysis(PlotPtAnalysisView plotPtAnalysis)
		{
			// When the current user's right for function "238" is of type none, analysis changes
			// are never reported, even if the analysis view is modified.
			if(FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "238"))
			{
				return 0;
			}

			if(plotPtAnalysis != null)
			{
				if(plotPtAnalysis.IsModifying || plotPtAnalysis.IsModified)
				{
					return PlotInfoLevels.PlotPtAnalysis;
				}
			}

			return 0;
		}
		#endregion
	}
}
