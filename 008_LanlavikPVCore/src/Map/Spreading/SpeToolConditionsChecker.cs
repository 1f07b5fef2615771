/*
 * Static precondition checks for the SPE tool. They test whether an exclusion-cause farm-group
 * sheet exists, whether a visible Sns sheet is loaded, and whether the selected plots or spreading
 * units all belong to one farm.
 */
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public static class SpeToolConditionsChecker
    {
        public static bool ExclusionCauseFarmGroupExist(SheetManagerModule sheetModule)
        {
            return SpeToolHelper.GetExclusionCauseFarmGroupSheet(sheetModule) != null;
        }

        public static bool SnsSheetVisible(SheetManagerModule sheetModule)
        {
            // A sheet whose visibility is unset counts as hidden.
            return sheetModule.GetSheets().FirstOrDefault((item) => item.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == Common.Map.SheetBusinessKindKind.Sns && (item.MapSheetSettings.IsVisible ?? false)) != null;
        }

        public static bool SelectionSameFarm(InputPlotModule module)
        {
            // Compares farm ids across the whole selection, whether or not the plots pass
            // IsValidPlot.
            return module.CurrentItems.SelectedItems.Select(item => item.PlotDescription.FarmId).AllEqual();
        }

        public static bool SelectionSameFarm(InputSpreadingUnitModule module)
        {
            return module.CurrentItems.SelectedItems.Select(item => item.FarmId).AllEqual();
        }
    }
}
