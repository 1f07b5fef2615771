/*
 * Runs an interactive mode for moving labels on the active map sheet. Start creates a
 * ToolMoveLabel limited to surface and point geometries, registers two temporary label styles
 * (polygon and point) drawn with an orange background, assigns them to matching geometries and
 * switches the map to MoveLabel mode. Stop undoes those steps and returns to Normal. While the
 * tool is active, changes to its CurrentPoint are mirrored into IsMoveAnchorPossible and
 * IsMoveBasePossible. Validate switches the aspects of moved points to 2D, saves the label
 * positions through the map service, then commits the tool.
 */
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Config.ConfigMap;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using LabelPosition = Lanlavik.PV.Common.Map.Labels.LabelPosition;

namespace Lanlavik.PV.Core.Map.Labels
{
    public class MoveLabelTool : ToolBase
    {
        #region Constructors

        public MoveLabelTool(IMapModule hostModule)
        {
            _hostModule = hostModule;
            // Both style ids are created once per instance and reused by every Start/Stop cycle.
            // Stop removes the styles by id, so a later Start can add them again.
            _polygonLabelStyleId = Guid.NewGuid();
            _pointLabelStyleId = Guid.NewGuid();
        }

        #endregion

        #region Members

        private readonly IMapModule _hostModule;
        private ToolMoveLabel? _tool = null;
        private Guid _polygonLabelStyleId;
        private Guid _pointLabelStyleId;
        private bool _isMoveAnchorPossible;
        private bool _isMoveBasePossible;
        #endregion

        #region Implementation of AbstractTool

        protected override void Dispose(bool disposing)
        {
            // Dispose stops only an active tool, since Stop dereferences _tool and clears it.
            if (IsActive)
            {
                Stop();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// True from Start until Stop sets _tool back to null.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _tool != null;
            }
        }

        public bool IsMoveAnchorPossible
        {
            get { return _isMoveAnchorPossible; }
            private set
            {
                // The equality check means PropertyChanged is raised only on a real change, not on
                // every CurrentPoint notification.
                if (_isMoveAnchorPossible == value) return;
                _isMoveAnchorPossible = value;
                OnPropertyChanged(nameof(IsMoveAnchorPossible));
            }
        }

        public bool IsMoveBasePossible
        {
            get { return _isMoveBasePossible; }
            private set
            {
                if (_isMoveBasePossible == value) return;
                _isMoveBasePossible = value;
                OnPropertyChanged(nameof(IsMoveBasePossible));
            }
        }

        public override void Start()
        {
            _tool = new ToolMoveLabel(_hostModule.PVMapEngine.ToolManager);
            // The same predicate picks the geometries that get temporary styles here and the ones
            // handed back to the engine in Stop.
            _tool.GeometryFilter = (g) => g.Geometry is Surface || g.Geometry is IC.Core.Geometries.Point;
            _tool.PropertyChanged += Tool_PropertyChanged;

            MapEngineRef mapEngine = _hostModule.PVMapEngine.Content;
            // The 2D aspect-point display stays on for the whole session. Stop turns it off only
            // after the tool is disposed.
            _hostModule.PVMapEngine.SetAspectPoint2dOnActiveSheet(true, _hostModule.AspectDataProvider, _hostModule.ImageDataProvider);

            LabelSheetStyles styles = _hostModule.PVMapEngine.GetLabelSheetStyles(mapEngine.Map.ActiveSheet.Id);
            _hostModule.PVMapEngine.SetLabelVisibilityType(LabelVisibility.Free);
            // The copy keeps the orange background off the sheet's own attributes. Both temporary
            // styles receive this one instance as Tag, so UpdateLabelSize changes a shared object.
            LabelAspectRendererAttribs labelAspectRendererAttribs = styles.AspectAttribs.Clone();
            labelAspectRendererAttribs.BackColor = Color.Orange;

            LabelStyleRef polygonLabelStyle = mapEngine.LabelStyles.Add(_polygonLabelStyleId);
            polygonLabelStyle.IdRenderer = 0;
            polygonLabelStyle.SizeMode = LabelSizeMode.Fit;
            polygonLabelStyle.Visibility = LabelVisibility.Free;
            polygonLabelStyle.Size = _hostModule.PVMapEngine.GetDefaultLabelSize(labelAspectRendererAttribs.FontSize);
            polygonLabelStyle.Tag = labelAspectRendererAttribs;

            mapEngine.Map.ActiveSheet.VisibleLabelStyles.Add(polygonLabelStyle.Id);

            LabelStyleRef pointLabelStyle = mapEngine.LabelStyles.Add(_pointLabelStyleId);
            pointLabelStyle.IdRenderer = 3;
            pointLabelStyle.SizeMode = LabelSizeMode.Fit;
            pointLabelStyle.Visibility = LabelVisibility.Free;
            pointLabelStyle.Size = _hostModule.PVMapEngine.GetDefaultLabelSize(labelAspectRendererAttribs.FontSize);
            pointLabelStyle.Tag = labelAspectRendererAttribs;
            // Only point labels get a Point2dLabelLocater. Polygon labels keep the style's default
            // placement.
            pointLabelStyle.Locater = new Common.Map.Point2dLabelLocater();

            mapEngine.Map.ActiveSheet.VisibleLabelStyles.Add(pointLabelStyle.Id);

            // Geometries rejected by the filter keep the label style they already had.
            foreach (GeometryRef g in mapEngine.Map.ActiveSheet.GetGeometries(GeometryOrder.RenderingList))
            {
                if (_tool.GeometryFilter(g) == false) continue;
                if (g.Geometry is IC.Core.Geometries.Point)
                {
                    g.LabelStyle = pointLabelStyle;
                }
                else
                {
                    g.LabelStyle = polygonLabelStyle;
                }
            }

            // The tool is registered with the manager before being activated.
            _hostModule.PVMapEngine.ToolManager.Add(_tool);
            _tool.Active = true;

            _hostModule.MainModule.MapMode = MapMode.MoveLabel;
        }

        public override void Stop()
        {
            MapEngineRef mapEngine = _hostModule.PVMapEngine.Content;

            // The tool is deactivated and unregistered before any style is touched, so it stops
            // working with geometries that are about to change.
            _tool.Active = false;
            _hostModule.PVMapEngine.ToolManager.Remove(_tool);
            _hostModule.PVMapEngine.SetLabelVisibilityType(LabelVisibility.None);
            // This must run before _tool is cleared, because the Where clause uses
            // _tool.GeometryFilter.
            _hostModule.PVMapEngine.SetGeometryLabelStyle(mapEngine.Map.ActiveSheet.Id, mapEngine.Map.ActiveSheet.GetGeometries(GeometryOrder.RenderingList).Where(item => _tool.GeometryFilter(item)).Select(item => item.Id));

            // Each style is removed from the sheet's visible list before it is removed from the
            // engine's style collection.
            mapEngine.Map.ActiveSheet.VisibleLabelStyles.Remove(_polygonLabelStyleId);
            mapEngine.Map.ActiveSheet.VisibleLabelStyles.Remove(_pointLabelStyleId);
            mapEngine.LabelStyles.Remove(_polygonLabelStyleId);
            mapEngine.LabelStyles.Remove(_pointLabelStyleId);

            // The handler is detached before disposal so a late CurrentPoint notification cannot
            // reach UpdatePossibleActions with a null _tool.
            _tool.PropertyChanged -= Tool_PropertyChanged;
            _tool.Dispose();
            _tool = null;

            _hostModule.PVMapEngine.SetAspectPoint2dOnActiveSheet(false, _hostModule.AspectDataProvider, _hostModule.ImageDataProvider);

            _hostModule.MainModule.MapMode = MapMode.Normal;
        }

        /// <summary>
        /// When inactive this does nothing. Otherwise it recomputes each style's size from its
        /// attribute font size and stores the value in both FontSizeMm and Size.
        /// </summary>
        public void UpdateLabelSize()
        {
            if (IsActive == false) return;
            LabelStyleRef polygon = _hostModule.PVMapEngine.Content.LabelStyles.Get(_polygonLabelStyleId);
            LabelAspectRendererAttribs polygonAspectAttribs = (LabelAspectRendererAttribs)polygon.Tag;
            polygonAspectAttribs.FontSizeMm = _hostModule.PVMapEngine.GetDefaultLabelSize(polygonAspectAttribs.FontSize);
            polygon.Size = polygonAspectAttribs.FontSizeMm;

            LabelStyleRef point = _hostModule.PVMapEngine.Content.LabelStyles.Get(_pointLabelStyleId);
            LabelAspectRendererAttribs pointAspectAttribs = (LabelAspectRendererAttribs)point.Tag;
            pointAspectAttribs.FontSizeMm = _hostModule.PVMapEngine.GetDefaultLabelSize(pointAspectAttribs.FontSize);
            point.Size = pointAspectAttribs.FontSizeMm;
        }

        public override bool CanCancel()
        {
            // Cancel and validate become available only after the active tool reports a move.
            return IsActive && _tool!.IsMoved;
        }

        public override void Cancel()
        {
            // Requires an active tool. Cancel and CancelAll forward straight to it.
            _tool!.Cancel();
        }

        public override bool CanValidate()
        {
            return IsActive && _tool!.IsMoved;
        }

        public void Validate()
        {
            // Point aspects are switched to 2D before positions are saved, so the stored positions
            // match the 2D display.
            UpdateAspects2d();
            Config.ConfigMap.ConfigMap.MapCategorySheetView sheet = _hostModule.SheetModule.GetMapCategorySheetView(_hostModule.LookupActiveSheet.Id);

            // Each entry pairs a moved label's position and geometry id with the active sheet's
            // map-settings id. The list is read before the tool's own Validate runs.
            List<LabelPosition> positions = _tool!.GetCurrent().Select(item =>
                   new LabelPosition(item.LabelPosition, item.Id, sheet.MapSheetSettings.Id)).ToList();
            BusinessResult businessResult = ServiceProviderHelper<Map.IMapService>.Instance.UpdateLabelPositions(sheet.SheetId, sheet.LookupSheet.SheetBusinessKind.SheetBusinessKindKind, positions);
            _tool.Validate();
            // The business result is checked after the tool has validated, so the tool is
            // committed whatever the service returned.
            _hostModule.CheckBusinessResult(businessResult);
        }

        public override void CancelAll()
        {
            _tool!.CancelAll();
        }

        #endregion Implementation of AbstractTool

        #region Events from tool

        private void Tool_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only CurrentPoint changes affect the two flags. Other tool properties are ignored.
            if (e.PropertyName == nameof(ToolMoveLabel.CurrentPoint))
            {
                UpdatePossibleActions();
            }
        }

        private void UpdatePossibleActions()
        {
            // At most one flag is true. Both are false when CurrentPoint is neither Anchor nor
            // Base.
            IsMoveAnchorPossible = _tool!.CurrentPoint == ToolMoveLabel.LabelPoint.Anchor;
            IsMoveBasePossible = _tool.CurrentPoint == ToolMoveLabel.LabelPoint.Base;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Collects the distinct aspects behind moved point labels and saves those not yet in 2D
        /// mode. For example, three moved points sharing two aspects, one already 2D, produce a
        /// single updated aspect. Listeners are then notified through OnAspectsModified.
        /// </summary>
        private void UpdateAspects2d()
        {
            IEnumerable<Guid> items = _tool!.GetCurrent().Where(item => item.Geometry is IC.Core.Geometries.Point).Select(item => item.IdAspect).Distinct();
            List<Guid> aspectIds = items.ToList();
            // The early returns, here and after the loop, avoid a service call and event with
            // nothing to update.
            if (aspectIds.Count == 0) return;

            AspectCollection aspects = new AspectCollection();
            foreach (Guid aspectId in aspectIds)
            {
                Aspect aspect = _hostModule.AspectDataProvider[aspectId];
                if (aspect.AspectPoint.DisplayMode == Aspect2D3D.Mode2d) continue;
                aspect.AspectPoint.DisplayMode = Aspect2D3D.Mode2d;
                aspects.Add(aspect);
            }

            if (aspects.Count == 0) return;

            ServiceProviderHelper<Common.Map.Representation.IAspectService>.Instance.UpdateAspects(aspects, out BusinessResult businessResult);
            _hostModule.AspectDataProvider.OnAspectsModified(_hostModule.AspectDataProvider, new AspectDataProvider.AspectsModifiedEventArgs(aspects));
        }
        #endregion
    }
}
