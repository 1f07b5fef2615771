/*
 * Drives a map tool that draws a rectangle as a parallelogram whose corner angle is held at a
 * right angle, and mirrors its state into bindable properties for a user interface. Start creates
 * the ToolParallelogram, registers it with the host's tool manager and subscribes to its
 * notifications. Tool_PropertyChanged then copies the zone under the cursor, the tool state, the
 * side lengths and the area into this object's properties. Length, Width and Area also work the
 * other way, writing user-entered values back into the tool. Validate turns the current shape into
 * a GeoObject on the active sheet, and Stop tears the tool down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.Modification;
using Lanlavik.IC.Projections;

namespace Lanlavik.PV.Core.Map
{
    public class RectangleTool : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Host that supplies the tool manager, the main module whose map mode is switched, the map
        /// engine whose active sheet receives validated shapes, and CancelEdit.
        /// </summary>
        private readonly UIMapForm.IMapModule _hostModule;

        /// <summary>
        /// Null before Start and after Stop, and IsActive reports whether it is set; the methods
        /// and setters that dereference it expect Start to have run and Stop not yet.
        /// </summary>
        private ToolParallelogram _tool;
        private void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        private bool _isCreating = true;
        public bool IsCreating
        {
            get { return _isCreating; }
            private set
            {
                if (_isCreating == value) return;
                _isCreating = value;
                OnPropertyChanged("IsCreating");
            }
        }

        private bool _isModifying;
        public bool IsModifying
        {
            get { return _isModifying; }
            private set
            {
                if (_isModifying == value) return;
                _isModifying = value;
                OnPropertyChanged("IsModifying");
            }
        }

        private bool _canMove;
        public bool CanMove
        {
            get { return _canMove; }
            private set
            {
                if (_canMove == value) return;
                _canMove = value;
                OnPropertyChanged("CanMove");
            }
        }

        private bool _doResize = true;
        /// <summary>
        /// Setting false locks both side lengths on the tool and true unlocks them; it writes to
        /// the tool, so it needs Start to have run.
        /// </summary>
        public bool DoResize
        {
            get { return _doResize; }
            set
            {
                _tool.LengthAFixed = !value;
                _tool.LengthBFixed = !value;
                _doResize = value;
            }
        }

        private bool _canResize;
        public bool CanResize
        {
            get { return _canResize; }
            private set
            {
                // While resizing is disabled, updates are ignored, so CanResize keeps the value it
                // had when DoResize was turned off and raises no notification.
                if (_canResize == value || !DoResize) return;
                _canResize = value;
                OnPropertyChanged("CanResize");
            }
        }

        private bool _canPivot;
        public bool CanPivot
        {
            get { return _canPivot; }
            private set
            {
                if (_canPivot == value) return;
                _canPivot = value;
                OnPropertyChanged("CanPivot");
            }
        }

        /// <summary>
        /// Translates tool notifications into this object's properties; each setter raises its own
        /// notification only when its value actually changes.
        /// </summary>
        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentZoneOver":
                    CanMove = (_tool.CurrentZoneOver == ToolModificationParallelogram.Zones.Move);
                    // Resizing is offered over any zone that is neither the move area nor empty
                    // space, so the handler zones below count for both resizing and pivoting.
                    CanResize = (_tool.CurrentZoneOver != ToolModificationParallelogram.Zones.Move) && (_tool.CurrentZoneOver != ToolModificationParallelogram.Zones.None);
                    CanPivot = (_tool.CurrentZoneOver == ToolModificationParallelogram.Zones.LengthAHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationParallelogram.Zones.LengthBHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationParallelogram.Zones.AngleHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationParallelogram.Zones.AngleABCHandler);
                    break;
                case "State":
                    ToolStateChanged();
                    break;
                case "LengthA":
                    Length = _tool.LengthA;
                    break;
                case "LengthB":
                    Width = _tool.LengthB;
                    break;
                case "Area":
                    // Marks the incoming area as coming from the tool, so the Area setter only
                    // records it instead of rescaling the sides again.
                    _areaToolChanged = true;
                    Area = _tool.Area;
                    break;
            }
        }

        /// <summary>
        /// Runs on each tool State change: on entering modification it turns the shape to the
        /// screen horizontal at the cursor, sets IsCreating and IsModifying as opposites, and
        /// releases the angle and length locks that SetDefaultValue set for creation.
        /// </summary>
        private void ToolStateChanged()
        {
            if (_tool.State == ToolParallelogram.States.Modification)
            {
                // The automatic rotation runs between SuspendHistory and ResumeHistory so it stays
                // outside the tool's history.
                _tool.SuspendHistory();
                _tool.Angle = GetAngleToScreenHorizontal(_hostModule.ToolManager.General);
                _tool.ResumeHistory();
            }
            IsCreating = !(_tool.State == ToolParallelogram.States.Modification);
            IsModifying = (_tool.State == ToolParallelogram.States.Modification);
            if (!IsCreating)
            {
                _tool.AngleFixed = false;
                _tool.LengthAFixed = false;
                _tool.LengthBFixed = false;
            }
        }

        /// <summary>
        /// Maps two device points, one pixel left and one pixel right of the cursor, to map
        /// coordinates, then transforms both from the internal reference system to the default map
        /// reference system. It returns the angle of the vector between them, and SquareTool uses
        /// it as well.
        /// </summary>
        internal static double GetAngleToScreenHorizontal(ToolGeneral general)
        {
            // Calculate on screen points (only the angle is of interest).
            Point2d onScreenBeforePoint = general.DeviceToMap(new Point2d(general.CursorPositionDevice.X - 1, general.CursorPositionDevice.Y));
            Point2d onScreenAfterPoint = general.DeviceToMap(new Point2d(general.CursorPositionDevice.X + 1, general.CursorPositionDevice.Y));

            // Transform onto the row display.
            using (var t_cache = new TransformationCache())
            {
                // The transformation cache is disposed as soon as both points are projected.
                var t = t_cache.Get(general.InternalSrsId, general.DefaultMapSrs);

                onScreenBeforePoint = t.Forward(onScreenBeforePoint);
                onScreenAfterPoint = t.Forward(onScreenAfterPoint);
            }

            // Get the angle of the "row".
            var vector = new Vector2d(onScreenBeforePoint, onScreenAfterPoint);

            // Angle of the "horizontal" as defined on the screen
            return vector.Angle();
        }

        public bool IsActive
        {
            get { return _tool != null; }
        }

        public RectangleTool(UIMapForm.IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        /// <summary>
        /// Clearing the cancel and validate keys leaves Cancel, CancelAll and Validate on this
        /// class as the way to trigger those actions.
        /// </summary>
        public void Start()
        {
            _tool = new ToolParallelogram(_hostModule.ToolManager);
            _tool.CancelKey = Keys.None;
            _tool.CancelAllKey = Keys.None;
            _tool.ValidateKey = Keys.None;
            // Subscribing before SetDefaultValue lets any notifications raised while the defaults
            // are applied reach Tool_PropertyChanged.
            _tool.PropertyChanged += Tool_PropertyChanged;
            // The shape is valid only when both sides measure at least 0.5; for example, 100 by
            // 0.4 makes CanValidate false.
            _tool.IsValidAdditionalCheck = CheckLenghts;
            _hostModule.ToolManager.Add(_tool);
            _tool.Active = true;

            SetDefaultValue();

            // Switches the main module to zone selection while the tool runs; Stop switches it
            // back to the default mode.
            _hostModule.MainModule.MapMode = Common.Map.MapMode.SelectZone;
        }

        private bool CheckLenghts(ToolModificationGeometry toolModificationGeometry)
        {
            return ((toolModificationGeometry as ToolModificationParallelogram).LengthA >= 0.5 &&
                    (toolModificationGeometry as ToolModificationParallelogram).LengthB >= 0.5);
        }

        /// <summary>
        /// Presets a 100 by 50 right-angled rectangle at angle 0, with each value locked so
        /// creation places exactly this shape; Cancel reapplies it once nothing is left to cancel.
        /// </summary>
        private void SetDefaultValue()
        {
            _tool.AngleABCFixed = true;
            _tool.AngleABC = Math.PI / 2;
            _tool.AngleFixed = true;
            _tool.Angle = 0;
            _tool.LengthAFixed = true;
            _tool.LengthA = 100;
            _tool.LengthBFixed = true;
            _tool.LengthB = 50;
        }

        /// <summary>
        /// Undoes Start in reverse: it deactivates and unregisters the tool, unsubscribes before
        /// disposing so no later notification reaches this object, and clears the field so IsActive
        /// becomes false.
        /// </summary>
        public void Stop()
        {
            _tool.Active = false;
            _hostModule.ToolManager.Remove(_tool);
            _tool.PropertyChanged -= Tool_PropertyChanged;
            _tool.Dispose();
            _tool = null;

            _hostModule.MainModule.MapMode = Common.Map.MapMode.Default;
        }

        public bool CanCancel()
        {
            return _tool.IsCancelPossible;
        }
        public void Cancel()
        {
            _tool.Cancel();
            // When the cancel left nothing more to cancel, the defaults are restored so the next
            // creation starts again from the preset rectangle.
            if (!_tool.IsCancelPossible)
                SetDefaultValue();
        }

        public void CancelAll()
        {
            // Cancels the host's pending edit before clearing all of the tool's steps.
            _hostModule.CancelEdit();
            _tool.CancelAll();
        }
        public bool CanValidate()
        {
            return IsActive && _tool.IsValid;
        }
        /// <summary>
        /// Adds the tool's current parallelogram to the active sheet as a GeoObject with the given
        /// id, a visible label and the sheet's id as label style; it does not check CanValidate
        /// itself.
        /// </summary>
        public void Validate(Guid mapObjectId)
        {
            var parallo = _tool.GetCurrent();
            var geoObject = new GeoObject(mapObjectId, parallo) { LabelVisible = true, IdLabelStyle = _hostModule.MapEngine.Content.Map.ActiveSheet.Id };
            _hostModule.MapEngine.Content.Map.ActiveSheet.Add(geoObject);
        }

        private double _length;
        public double Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    _length = value;
                    // The tool is written only when it differs, so a value that arrived from the
                    // tool's LengthA notification is not pushed back into it.
                    if (_tool.LengthA != value)
                    {
                        _tool.LengthA = value;
                    }
                    OnPropertyChanged("Length");
                }
            }
        }

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width != value)
                {
                    _width = value;
                    if (_tool.LengthB != value)
                    {
                        _tool.LengthB = value;
                    }
                    OnPropertyChanged("Width");
                }
            }
        }

        private double _area;
        private bool _areaToolChanged;

        /// <summary>
        /// A user-entered area rescales both sides and keeps their ratio, while an area reported by
        /// the tool (flag set in Tool_PropertyChanged) is only recorded; an unchanged value just
        /// clears the flag.
        /// </summary>
        public double Area
        {
            get { return _area; }
            set
            {
                if (_area != value)
                {
                    if (!_areaToolChanged)
                    {
                        // With a zero side the ratio is undefined, so the sides stay as they are
                        // and the stored area is only reread from the tool.
                        if (_tool.LengthA != 0 && _tool.LengthB != 0)
                        {
                            var previousLength = _tool.LengthA;
                            var previousWidth = _tool.LengthB;

                            _areaToolChanged = true;
                            // The flag is set before each side change, so any area notification
                            // the tool raises in response takes the recording branch. Example: a
                            // 100 by 50 rectangle asked for 200 gives Length = sqrt(200 * 100 /
                            // 50) = 20 and Width = 20 * 50 / 100 = 10, and 20 * 10 = 200.
                            Length = Math.Sqrt(value * previousLength / previousWidth);
                            _areaToolChanged = true;
                            Width = Length * previousWidth / previousLength;
                        }
                    }
                    else
                    {
                        // Clears the one-shot flag so the next user-entered area rescales again.
                        _areaToolChanged = false;
                    }
                    // The stored area is read back from the tool rather than taken from the
                    // request, so it matches the shape the tool actually holds.
                    _area = _tool.Area;
                    OnPropertyChanged("Area");
                }
                else
                    _areaToolChanged = false;
            }
        }
    }
}
