/*
 * Subscribes this module's handlers to value-change notifications on the child views it edits:
 * rainfall, residue analysis, meadow farming mode and previous fertilizer inputs. Each method only
 * attaches handlers and computes nothing. Most fields share one generic handler per view, while a
 * few fields get a dedicated handler, and some get both. Handlers are added with +=, so every call
 * to one of these methods adds one more subscription, and a repeated call makes each change run
 * the same handler again.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie des apports organiques et minéraux 
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        /// <summary>
        /// Initialisation des events de FertiPlotPluvio
        /// </summary>
        private void InitFertiPlotPluvioViewEvents()
        {
            // August through March share the generic rainfall handler. This run appears to follow
            // a season that starts in August.
            FertiPlotPluvioView.PluvioAugustProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioSeptemberProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioOctoberProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioNovemberProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioDecemberProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioJanuaryProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioFebruaryProperty.Changed += FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioMarchProperty.Changed += FertiPlotPluvioProperty_Changed;
            // April through July go to a different handler than the other months. Editing one of
            // these four months therefore runs
            // UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed rather than the generic
            // rainfall handler.
            FertiPlotPluvioView.PluvioAprilProperty.Changed += UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioMayProperty.Changed += UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioJuneProperty.Changed += UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed;
            FertiPlotPluvioView.PluvioJulyProperty.Changed += UpdateDataSourceKindOn_FertiPlotPluvioProperty_Changed;
            // The yearly total is wired to the same generic handler as August through March, not
            // to the April–July one.
            FertiPlotPluvioView.PluvioYearProperty.Changed += FertiPlotPluvioProperty_Changed;
        }

        /// <summary>
        /// Initialisation des events de ResiduAnalysisData
        /// </summary>
        private void InitResiduAnalysisDataViewEvents()
        {
            // NO3 and NH4 each have their own handler, and this view has no shared generic
            // handler.
            ResiduAnalysisDataView.NO3Property.Changed += NO3Property_Changed;
            ResiduAnalysisDataView.NH4Property.Changed += NH4Property_Changed;
        }

        /// <summary>
        /// Initialisation des events de MeadowFarmingMode
        /// </summary>
        private void InitMeadowFarmingModeViewEvents()
        {
            // The yield field is subscribed twice. Its dedicated handler is attached here, and
            // MeadowFarmingModeProperty_Changed is attached further down, so one yield change runs
            // both.
            MeadowFarmingModeView.MeadowFarmingModeYieldProperty.Changed += MeadowFarmingModeYieldProperty_Changed;
            // Only the dedicated handler is attached to this field, so the generic meadow handler
            // does not run when it changes.
            MeadowFarmingModeView.MeadowFarmingModeAppCoeffUseIdProperty.Changed += MeadowFarmingModeAppCoeffUseIdProperty_Changed;
            // Yield rate, livestock unit and meadow days feed only the generic meadow handler.
            MeadowFarmingModeView.MeadowFarmingModeYieldRateProperty.Changed += MeadowFarmingModeProperty_Changed;
            MeadowFarmingModeView.LivestockUnitProperty.Changed += MeadowFarmingModeProperty_Changed;
            MeadowFarmingModeView.MeadowDaysFarmingModeProperty.Changed += MeadowFarmingModeProperty_Changed;
            // This is the second handler on the yield field. It is added after the dedicated one.
            MeadowFarmingModeView.MeadowFarmingModeYieldProperty.Changed += MeadowFarmingModeProperty_Changed;
            // This event is on a view instance rather than on a property descriptor. It lets the
            // module react when the view applies its default values.
            MeadowFarmingModeView.MeadowFarmingModeViewInstance.SetDefaultValues += MeadowFarmingModeViewInstance_SetDefaultValues;
        }

        /// <summary>
        /// Initialiser des events de DernierApportFertilisantView
        /// </summary>
        private void InitPreviousInputFertilizerViewEvents()
        {
            // The last three doses each get a dedicated handler. Only the antepenultimate dose is
            // also wired to the generic handler below.
            PreviousInputFertilizerView.PreviousDoseProperty.Changed += PreviousDoseProperty_Changed;
            PreviousInputFertilizerView.PenultimateDoseProperty.Changed += PenultimateDoseProperty_Changed;
            PreviousInputFertilizerView.AntePenultimateDoseProperty.Changed += AntePenultimateDoseProperty_Changed;
            // A fertilizer change runs only its dedicated handler and never the generic one.
            PreviousInputFertilizerView.FertilizerIdProperty.Changed += FertilizerIdProperty_Changed;
            PreviousInputFertilizerView.NumberOfYearsOfOrgaIntakesIdProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.BRETOrganicIntakeFreqIdProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.GBRETOrganicIntakeFreqIdProperty.Changed += PreviousInputFertilizerProperty_Changed;
            // This field already has AntePenultimateDoseProperty_Changed, so one change to it runs
            // two handlers.
            PreviousInputFertilizerView.AntePenultimateDoseProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.PreviousDoseInjectedProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.PreviousIntakeDateProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.GBRETGCOrganicIntakeFreqProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.PreviousOrganicSupplyNumberProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.PenultimateOrganicSupplyNumberProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.AntePenultimateOrganicSupplyNumberProperty.Changed += PreviousInputFertilizerProperty_Changed;
            // The older doses (minus 3 to minus 5) have no dedicated handler, and a change to them
            // runs only the generic previous-input handler.
            PreviousInputFertilizerView.Minus3DoseProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.Minus4DoseProperty.Changed += PreviousInputFertilizerProperty_Changed;
            PreviousInputFertilizerView.Minus5DoseProperty.Changed += PreviousInputFertilizerProperty_Changed;
        }
    }
}
