/*
 * Runs a session that cuts the selected area with a drawn line, using the cut-line tool and
 * distance helper taken from the engine's tool manager. Start configures the cut tool and the
 * distance helper the same way the creation tools do. It also takes the label style of the first
 * selected item as the default label style, hides area labels, and supplies a label getter for the
 * resulting pieces. Stop undoes all of this and restores label visibility from the saved map user
 * settings rather than from the values in force when Start ran. IsActive is true between Start and
 * Stop.
 */
using System;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Cut;
using Lanlavik.IC.Core.Tools.DistanceHelper;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Tool to cut area with a line
    /// </summary>
    public class CutLineTool : ToolBase
    {
        public IMapModule HostModule { get; }

        /// <summary>
        /// Binding from cut-line updates to the distance helper's reset command, created in Start
        /// and disposed in Stop.
        /// </summary>
        private MapCommandLauncher _distanceHelperResetBinding;

        /// <summary>
        /// Cut tool used
        /// </summary>
        public ToolCutLine CutLine { get; private set; }

        /// <summary>
        /// Distance helper tool used
        /// </summary>
        public ToolDistanceHelper DistanceHelper { get; private set; }

        /// <summary>
        /// Is tool active ?
        /// </summary>
        public bool IsActive
        {
            get { return CutLine != null; }
        }

        /// <summary>
        /// Initialize tool
        /// </summary>
        public CutLineTool(IMapModule hostModule)
        {
            HostModule = hostModule;
        }

        /// <summary>
        /// Start tool
        /// </summary>
        public override void Start()
        {
            PVMapEngine engine = HostModule.PVMapEngine;
            ToolManager toolManager = engine.ToolManager;

            CutLine = toolManager.CutLine;
            CutLine.CancelKey = Keys.None;
            CutLine.CancelAllKey = Keys.None;
            CutLine.ValidateKey = Keys.None;
            // The minimum area threshold is set to 100 on every Start.
            CutLine.AreaMinTreshold = 100;
            DistanceHelper = toolManager.DistanceHelper;
            ToolAttraction attraction = toolManager.Attraction;
            DistanceHelper.SetupCommand.Sources.Add(new SetupCommandSourceCutLine { CutLine = CutLine });
            DistanceHelper.SetupCommand.Sources.Add(
                new SetupCommandSourceAttraction { Attraction = attraction }
            );
            _distanceHelperResetBinding = new MapCommandLauncher(
                MapTriggerBuilder.CutLineUpdated(CutLine),
                DistanceHelper.ResetCommand
            );

            // Requires at least one selected item; the first item's label style becomes the
            // default style for labels during the cut.
            toolManager.Label.DefaultStyleId = engine.Content.Selection.First().IdLabelStyle;
            // Area labels are switched off while cutting; Stop turns them back on only as far as
            // the saved user settings allow.
            engine.UpdateLabelVisibilitySettings(DisplayLabelKind.Areas, false, LabelGeometriesKind.Geometry);
            // Labels for cut pieces come from CutLabelGetter, which hands each area and index to
            // CutBandTool.
            CutLine.SetLabelGetter(CutLabelGetter);

            (CutLine as Tool).Active = true;
            (DistanceHelper as Tool).Active = true;
            OnPropertyChanged("CutLine");
            OnPropertyChanged("DistanceHelper");

            HostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Tool;
        }

        /// <summary>
        /// Stop tool
        /// </summary>
        public override void Stop()
        {
            PVMapEngine engine = HostModule.PVMapEngine;
            ToolManager toolManager = engine.ToolManager;

            HostModule.MainModule.MapMode = Lanlavik.PV.Common.Map.MapMode.Standard;
            (CutLine as Tool).Active = false;
            // The getter is cleared in Stop so the cut tool keeps no reference to this instance's
            // method after the session.
            CutLine.SetLabelGetter(null);
            (DistanceHelper as Tool).Active = false;
            DistanceHelper.SetupCommand.Sources.Clear();
            _distanceHelperResetBinding.Dispose();
            _distanceHelperResetBinding = null;

            // Restores label settings from stored map settings; IsLabelVisible is stored as a
            // number, and any nonzero value means visible.
            MapSettings settings = SettingsManager.GetSettings<MapSettings>();
            // Guid.Empty clears the default label style that Start copied from the selection.
            toolManager.Label.DefaultStyleId = Guid.Empty;
            engine.UpdateLabelVisibilitySettings(settings.MapUserSettings.LabelKind,
                settings.MapUserSettings.IsLabelVisible != 0, settings.MapUserSettings.LabelGeometriesVisibility);

            CutLine = null;
            DistanceHelper = null;
            OnPropertyChanged("CutLine");
            OnPropertyChanged("DistanceHelper");
        }

        /// <summary>
        /// Can cancel last action ?
        /// </summary>
        public override bool CanCancel()
        {
            // Undo is allowed only during a session and only when the cut tool reports that a
            // cancel is possible.
            return IsActive && CutLine.IsCancelPossible;
        }

        /// <summary>
        /// Cancel last action
        /// </summary>
        public override void Cancel()
        {
            // CutLine is null outside a session, so this must only run while IsActive is true.
            CutLine.Cancel();
        }

        /// <summary>
        /// Cancel all actionss
        /// </summary>
        public override void CancelAll()
        {
            CutLine.CancelAll();
        }

        /// <summary>
        /// Can validate the line ?
        /// </summary>
        public override bool CanValidate()
        {
            return IsActive && CutLine.IsValid;
        }

        /// <summary>
        /// Matches the getter signature expected by SetLabelGetter and passes the host module so
        /// CutBandTool can build the label for each cut area.
        /// </summary>
        private Label CutLabelGetter(double area, int index)
        {
            return CutBandTool.CutLabelGetter(HostModule, area, index);
        }
    }
}
