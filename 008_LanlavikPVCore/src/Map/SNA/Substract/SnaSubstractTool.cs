/*
 * Recomputes each selected plot's surface as its area minus the SNAs of the same farm, and changes
 * only the plots whose value moved. Execute first checks that there are plots and that the SNA
 * sheet is visible, then asks for confirmation. It then fills the shared SnaSubstractComputer
 * through SetupSnas, which must happen before any call to Substract. All surface updates run
 * between the Begin and End update calls on the plot module. One save and a message giving the
 * number of changed plots close the run.
 */
namespace Lanlavik.PV.Core.Map.SNA.Substract
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Lanlavik.Data;
    using Lanlavik.IC.Core;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Core.Map.Config.ConfigMap.ConfigMap;
    using Lanlavik.PV.Core.Map.Sheet;
    using Lanlavik.PV.Core.Map.Spreading;
    using Lanlavik.PV.Core.Map.Spreading.Compute;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
    using Lanlavik.Windows;

    public class SNASubstractTool
    {
        /// <summary>
        /// A single computer and its Snas collection serve every plot, and SetupSnas refills those
        /// Snas through SpeToolHelper.ResetSnas before the plot loop.
        /// </summary>
        private SnaSubstractComputer _computer;

        public InputPlotModule PlotModule { get; set; }

        private SheetManagerModule SheetModule
        {
            get
            {
                return this.PlotModule.SheetModule;
            }
        }

        private MapEngineRef MapEngine
        {
            get
            {
                return this.PlotModule.MapEngine.Content;
            }
        }

        public List<PlotView> Plots { get; set; }

        public SNASubstractTool()
        {
            this._computer = new SnaSubstractComputer();
            this._computer.Snas = new Snas();
        }

        public void Execute()
        {
            // With no plots the run stops after a message, before any zoom, confirmation or SNA
            // setup.
            if (this.Plots.Count == 0)
            {
                DialogBox.ShowMessage("Core.Map.UIMapForm.UIMapForm.SNASubstractNoSurfaces", MessageBoxButton.OK);
                return;
            }

            if (!this.SNASheetVisible())
            {
                DialogBox.Warning("Core.Map.UIMapForm.UIMapForm.SNASheetNotVisibleWarning");
                return;
            }

            this.PlotModule.ToolManager.Zoom.ZoomToFit();

            if (DialogBox.Confirm("Core.Map.UIMapForm.UIMapForm.SNASubstractConfirm", this.Plots.Count) == MessageBoxResult.Cancel)
            {
                return;
            }

            this.SetupSnas();

            this.PlotModule.BeginUpdateMapObjectSurfacesLengths();

            Wait.ShowWaitStatus();

            int substracted = 0;
            // Only plots whose surface really changed are counted, and the count is shown in the
            // closing message.
            foreach (var plotView in this.Plots)
            {
                if (this.Substract(plotView))
                {
                    substracted++;
                }
            }

            this.PlotModule.EndUpdateMapObjectSurfacesLengths();

            this.PlotModule.Save(false);

            DialogBox.ShowInformation("Core.Map.UIMapForm.UIMapForm.SNASubstractInformation", substracted);
        }

        private void SetupSnas()
        {
            var plotSheet = this.MapEngine.Map.ActiveSheet;

            // creation des SNA pour les parcelles
            var snasSetup = new SnasSetup
            {
                SpreadingTargets = this.Plots.Select(item => new SnasSetupSpreadingTarget(plotSheet, item.MapObjectId, item.PlotDescription.FarmId)).ToList(),
                Sheet = this.MapEngine.Map.Sheets.Get(
                    this.SheetModule.FindSheet(SheetBusinessKindKind.Sna).SheetId),
                HarvestYearId = this.PlotModule.DefaultFilter.HarvestYearId
            };
            // MoveNext is called until it returns false; the empty body means all the work happens
            // inside MoveNext, and snasSetup.Snas is read only after the loop ends.
            while (snasSetup.MoveNext())
            {
            }

            SpeToolHelper.ResetSnas(this._computer.Snas, snasSetup.Snas);
        }

        private bool Substract(PlotView plotView)
        {
            Target target = new Target();
            target.Geometry = this.PlotModule.MapEngine.Content.Map.ActiveSheet.Get(plotView.MapObjectId).Geometry;
            target.FarmId = plotView.PlotDescription.FarmId;
            // The remaining area is divided by the lookup unit's Conversion; for example, 25000
            // divided by a Conversion of 10000 gives 2.5.
            var surfaceM2 = this._computer.Execute(target).Area();
            var surfaceUnit = (decimal)surfaceM2 / this.PlotModule.SurfaceLookupUnit.Conversion;
            // A plot fully covered by SNAs is stored as 0.001 instead of 0.
            if (surfaceUnit == 0m)
            {
                surfaceUnit = 0.001M;
            }

            // A new value within 0.0001 of the stored surface leaves the plot untouched and
            // uncounted.
            if (Lanlavik.Math.AreClose((double)surfaceUnit, (double)plotView.PlotSurfaces.Surface.Value, 0.0001))
            {
                return false;
            }

            // BeginEdit comes before the assignment, and the PlotModule.Save at the end of Execute
            // follows the loop.
            plotView.PlotSurfaces.BeginEdit();
            plotView.PlotSurfaces.Surface = surfaceUnit;
            return true;
        }

        /// <summary>
        /// True when any sheet of SNA kind has IsVisible set to true; a null IsVisible counts as
        /// hidden.
        /// </summary>
        private bool SNASheetVisible()
        {
            return
                this.SheetModule.GetSheets().FirstOrDefault(
                    item =>
                    item.LookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Sna &&
                    item.MapSheetSettings.IsVisible.GetValueOrDefault()) != null;
        }
    }
}
