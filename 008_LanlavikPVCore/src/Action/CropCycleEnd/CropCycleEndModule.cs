/*
 * Marks the end of the crop cycle for plots taken from a single action. LoadData sets up lookups
 * and builds an ActionSelectedPlots entity from the action. Save then sends each selected plot id,
 * paired with an end date, to the input plot service. End dates come from the replaceable
 * GetPlotEndDate delegate. The constructor and every LoadData call reset it to the default, so a
 * custom delegate must be set after LoadData.
 */
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Action.SelectedPlot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Linq;


namespace Lanlavik.PV.Core.Action.CropCycleEnd
{
    public class CropCycleEndModule : UIItemModule<ActionSelectedPlots, ActionSelectedPlotsView>, IActionSelectedPlotsModule
    {
        public static readonly ObjectDescription<CropCycleEndModule> Description =
            new ObjectDescription<CropCycleEndModule>(ObjectScope.Application);

        /// <summary>
        /// Maps a plot id to its end date; Save calls it once per selected plot.
        /// </summary>
        public Func<Guid, DateTime> GetPlotEndDate { get; set; }
        /// <summary>
        /// Ignores plotId and returns the action's EndingDate.Value, so every plot gets the same
        /// date. Reading Value requires the action to have an ending date.
        /// </summary>
        private DateTime GetDefaultPlotEndDate(Guid plotId) => CurrentItem.Entity.Action.ActionDescription.EndingDate.Value;

        public CropCycleEndModule()
        {
            GetPlotEndDate = GetDefaultPlotEndDate;
        }

        private Lanlavik.PV.Common.List.Unit.LookupUnit _plotUnit;
        /// <summary>
        /// Resolved on first access through the helper, then cached for the module's lifetime.
        /// </summary>
        public Lanlavik.PV.Common.List.Unit.LookupUnit PlotUnit
        {
            get
            {
                if (_plotUnit == null)
                {
                    _plotUnit = ActionSelectedPlotsHelper.GetPlotUnit(this);
                }
                return _plotUnit;
            }
        }

        public BusinessResult LoadData(PV.Common.Action.Action action)
        {
            InitializeLookups(action);
            // Discards any custom end-date delegate set before this load.
            GetPlotEndDate = GetDefaultPlotEndDate;
            CurrentEntity = ActionSelectedPlots.Create(action);
            return new BusinessResult();
        }
        private void InitializeLookups(PV.Common.Action.Action action)
        {
            // The helper takes a list, so the single action is wrapped in a one-element list.
            BusinessResult businessResult = ActionSelectedPlotsHelper.InitializeLookups(this, new[] { action }.ToList());
            CheckBusinessResult(businessResult);
        }



        public void Save()
        {
            // For example, with plots A and B selected and the action ending on date D, the
            // service receives [(A, D), (B, D)].
            var selectedPlots = CurrentItem.Plots.SelectedItems.Select(item => item.PlotId).ToList();
            // When no plot is selected, the service is not called.
            if (selectedPlots.Count == 0)
            {
                return;
            }

            BusinessResult result = ServiceProviderHelper<IInputPlotService>.Instance.SetCropCycleEnd(selectedPlots.Select(id => Tuple.Create(id, GetPlotEndDate(id))).ToList());
            // The service result is handled by CheckBusinessResult, as in InitializeLookups.
            CheckBusinessResult(result);
        }
    }
}
