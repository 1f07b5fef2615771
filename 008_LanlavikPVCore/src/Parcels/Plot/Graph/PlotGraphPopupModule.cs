using System;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcels.Plot.Graph;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    /// <summary>
    /// Holds one PlotGraph entity for the selected plot and loads each chart's data only when that
    /// chart is first shown.
    /// </summary>
    public class PlotGraphPopupModule : UIItemModule<PlotGraph, PlotGraphView>
    {
        public PV.Core.Parcels.Plot.InputPlotModule HostModule
        {
            get;
            set;
        }

        /// <summary>
        /// Get the Current Plot
        /// </summary>
        public InputPlot.PlotView CurrentPlot
        {
            // Returns null when there is no host or no current item; most loaders below assume it
            // is not null.
            get { return HostModule != null && HostModule.CurrentItems != null ? HostModule.CurrentItems.CurrentItem : null; }
        }

        /// <summary>
        /// Get or Set the Current ammount Kind Used in Graphs
        /// </summary>
        public AmountKind AmountKind
        {
            get;
            set;
        }

        /// <summary>
        /// Get the graphs Headers
        /// </summary>
        public string Header
        {
            get
            {
                // An empty header is returned when no plot is selected rather than failing.
                if (this.CurrentPlot == null)
                    return String.Empty;

                string fullName = String.Empty;
                fullName += this.CurrentPlot.PlotDescription.Name;

                // The crop name is appended only when set, for example "North field - Wheat",
                // otherwise just "North field".
                if (!String.IsNullOrEmpty(CurrentPlot.PlotCrop.CropName))
                    fullName += " - " + CurrentPlot.PlotCrop.CropName;

                return fullName;
            }
        }

        /// <summary>
        /// Graph Fertilisation visibility
        /// </summary>
        public static Visibility FertiVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Graph Economic visibility
        /// </summary>
        public static Visibility EcoVisibility
        {
            get
            {
                // Cost and profitability charts are shown only when function "143" grants the
                // right.
                return FunctionManager.Instance.GetFunction("143").RightType == Rights.RightType.True ? Visibility.Visible : Visibility.Collapsed;

            }
        }

        /// <summary>
        /// Get the Fertilization graph title
        /// </summary>
        public static string FertiGraphTitle
        {
            get
            {
                // Function "125" chooses between the two ferti titles and, in LoadPlotGraphFerti,
                // whether forecasted values are requested.
                return FunctionManager.Instance.GetFunction("125").RightType == RightType.True ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.FertiGraphTitle") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.Graph.Message.FertiGraphTitleNoFerti");
            }
        }

        public PlotGraphPopupModule()
        {
        }

        public PlotGraphPopupModule(InputPlotModule moduleParent)
        {
            this.HostModule = moduleParent;

            // The entity must exist before CurrentItem is used on the next line.
            this.CurrentEntity = new PlotGraph();

            // Set PlotUnitSymbol is used in Tooltips
            // To Have PlotUnit
            CurrentItem.PlotUnitSymbol = CurrentPlot.PlotUnit.Symbol;

            // Set a Default AmountKind
            // Getting AmountKind from synthesis parameters
            var result = ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadPlotSynthesisSettings();

            // When the synthesis settings cannot be loaded, Forecasted is the fallback amount
            // kind.
            if (result.IsSuccess && result.Value != null)
            {
                this.AmountKind = result.Value.AmountKind;
            }
            else
            {
                this.AmountKind = AmountKind.Forecasted;
            }

        }

        /// <summary>
        /// Initialize the Profitability object
        /// </summary>
        public void LoadPlotGraphProfitability()
        {
            // Data is fetched only once; a failed load leaves it null, so the next call retries.
            if (this.CurrentItem.Profitability == null)
            {
                var result = ServiceProviderHelper<IPlotGraphService>.Instance.LoadProfitability(CurrentPlot.SupportId, CurrentPlot.PlotSurfaces.Surface.Value);
                if (!result.HasViolations())
                    this.CurrentEntity.Profitability = result.Value;
            }
        }

        /// <summary>
        /// Initialize the Costs object
        /// </summary>
        public void LoadPlotGraphCost()
        {
            if (this.CurrentItem.Costs == null)
            {
                var result = ServiceProviderHelper<IPlotGraphService>.Instance.LoadCost(CurrentPlot.SupportId);
                if (!result.HasViolations())
                {
                    // Area, yield and the cost total are set only on success, together with Costs,
                    // so the chart never sees half-filled values.
                    this.CurrentItem.Area = CurrentPlot.PlotSurfaces.Surface.Value;
                    this.CurrentItem.Yield = ComputeYield();
                    // The cost total is the sum of every returned item's value, for example 120 +
                    // 80 = 200.
                    this.CurrentItem.SumCosts = result.Value.Select(item => item.Value).Sum();
                    this.CurrentItem.PlotYieldSymbol = ComputeYieldSymbol();
                    this.CurrentEntity.Costs = result.Value;
                }
            }
        }

        /// <summary>
        /// renvoie le symbole de l'unité de rendement de la culture.
        /// </summary>
        /// <returns></returns>
        private string ComputeYieldSymbol()
        {
            // Stays null when the crop has no yield unit or the unit id is empty.
            string symbol = null;

            // S'il existe un rendement de culture
            if (CurrentPlot.PlotCrop.YieldUnitId.HasValue)
            {
                // Si le rendement n'est pas vide
                if (!GuidHelper.IsNullOrEmpty(CurrentPlot.PlotCrop.YieldUnitId.Value))
                {
                    symbol = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(CurrentPlot.PlotCrop.YieldUnitId.Value).Symbol;
                }

            }

            return symbol;
        }

        /// <summary>
        /// renvoie le rendentment exprimé soit en objectif soit en rendement réel
        /// </summary>
        /// <returns></returns>
        private decimal ComputeYield()
        {
            // Stays 0 when the selected yield is missing.
            decimal yield = default(decimal);

            // Si le rendement réel est bloqué
            if (CurrentPlot.PlotCrop.IsRealizedYieldLocked.Value == 1)
            {
                // Si le rendement réel existe
                if (CurrentPlot.PlotCrop.RealizedYield.HasValue)
                {
                    // On recupère le rendement réel
                    if (CurrentPlot.PlotCrop.RealizedYield.HasValue)
                        yield = CurrentPlot.PlotCrop.RealizedYield.Value;
                }
            }
            else
            {
                // Si l'objectif de rendement existe
                if (CurrentPlot.PlotCrop.ObjectiveYield.HasValue)
                {
                    // On recupère l'objectif de rendement
                    if (CurrentPlot.PlotCrop.ObjectiveYield.HasValue)
                        yield = CurrentPlot.PlotCrop.ObjectiveYield.Value;
                }
            }

            return yield;
        }

        /// <summary>
        /// Initialize the Fertilisation object
        /// </summary>
        public void LoadPlotGraphFerti()
        {
            if (this.CurrentItem.Fertis == null)
            {
                bool isForecastedExpected = FunctionManager.Instance.GetFunction("125").RightType == RightType.True;
                var result = ServiceProviderHelper<IPlotGraphService>.Instance.LoadFerti(CurrentPlot.PlotId, isForecastedExpected);

                if (!result.HasViolations())
                    this.CurrentEntity.Fertis = result.Value;
            }
        }

        /// <summary>
        /// Initialize the Home Graph object
        /// </summary>
        public void LoadPlotGraphHome()
        {
            if (this.CurrentItem.Home == null)
            {
                var result = ServiceProviderHelper<IPlotGraphService>.Instance.LoadHome(CurrentPlot.SupportId, CurrentPlot.PlotSurfaces.Surface.Value, CurrentPlot.PlotUnit.Symbol);

                if (!result.HasViolations())
                    this.CurrentEntity.Home = result.Value;
            }
        }
    }
}
