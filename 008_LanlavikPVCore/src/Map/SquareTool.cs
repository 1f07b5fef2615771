/*
 * Drives a map tool that draws a square and mirrors its state into bindable properties for a user
 * interface. Start creates a ToolSquare, registers it with the host's tool manager and subscribes
 * to its notifications. Tool_PropertyChanged then copies the zone, the state, the side width and
 * the area into this object's properties, and Width and Area write user-entered values back to the
 * tool. On entering modification, the square is turned to the screen horizontal through
 * RectangleTool's angle helper. Validate adds the current square to the active sheet, and Stop
 * tears the tool down.
 */
using System;
using System.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.PV.Core.Map
{
    public class SquareTool : INotifyPropertyChanged
    {
        private readonly UIMapForm.IMapModule _hostModule;

        /// <summary>
        /// Null before Start and after Stop, and IsActive reports whether it is set; the methods
        /// and setters that dereference it expect Start to have run and Stop not yet.
        /// </summary>
        private ToolSquare _tool;
        public event PropertyChangedEventHandler PropertyChanged;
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
        public bool DoResize
        {
            get { return _doResize; }
            set
            {
                // Setting false locks the side width on the tool and true unlocks it; this needs
                // Start to have run.
                _tool.WidthFixed = !value;
                _doResize = value;
            }
        }

        private bool _canResize;
        public bool CanResize
        {
            get { return _canResize; }
            private set
            {
                // While resizing is disabled, updates are ignored, so CanResize keeps its last
                // value and raises no notification.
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

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentZoneOver":
                    CanMove = (_tool.CurrentZoneOver == ToolModificationSquare.Zones.Move);
                    // Resizing is offered over any zone other than the move area and empty space,
                    // so the handler zones below count for both resizing and pivoting.
                    CanResize = (_tool.CurrentZoneOver != ToolModificationSquare.Zones.Move) && (_tool.CurrentZoneOver != ToolModificationSquare.Zones.None);
                    CanPivot = (_tool.CurrentZoneOver == ToolModificationSquare.Zones.WidthHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationSquare.Zones.AngleWidthHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationSquare.Zones.AngleHandler) ||
                               (_tool.CurrentZoneOver == ToolModificationSquare.Zones.AngleOppositeHandler);
                    break;
                case "State":
                    // On entering modification, the square is turned to the screen horizontal at
                    // the cursor between SuspendHistory and ResumeHistory, so the rotation stays
                    // outside the tool's history.
                    if (_tool.State == ToolSquare.States.Modification)
                    {
                        _tool.SuspendHistory();
                        _tool.Angle = RectangleTool.GetAngleToScreenHorizontal(_hostModule.ToolManager.General);
                        _tool.ResumeHistory();
                    }
                    IsCreating = !(_tool.State ==ToolSquare.States.Modification);
                    IsModifying = (_tool.State == ToolSquare.States.Modification);
                    // Once creation is over, the angle and width locks set by SetDefaultValue are
                    // released so the user can rotate and resize.
                    if (!IsCreating)
                    {
                        _tool.AngleFixed = false;
                        _tool.WidthFixed = false;
                    }
                    break;
                case "Width":
                    Width = _tool.Width;
                    break;
                case "Area":
                    // Marks the incoming area as coming from the tool, so the Area setter only
                    // records it instead of setting the width again.
                    _areaToolChanged = true;
                    Area = _tool.Area;
                    break;
            }
        }


        public bool IsActive
        {
            get { return _tool != null; }
        }

        public SquareTool(UIMapForm.IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        public void Start()
        {
            // Clearing the cancel and validate keys leaves Cancel, CancelAll and Validate on this
            // class as the way to trigger those actions, and subscribing before SetDefaultValue
            // lets notifications raised by the defaults reach the handler.
            _tool = new ToolSquare(_hostModule.ToolManager);
            _tool.CancelKey = Keys.None;
            _tool.CancelAllKey = Keys.None;
            _tool.ValidateKey = Keys.None;
            _tool.PropertyChanged += Tool_PropertyChanged;
            // The square is valid only when its side is at least 0.5, so a width of 0.4 makes
            // CanValidate false.
            _tool.IsValidAdditionalCheck = CheckWidth;
            _hostModule.ToolManager.Add(_tool);
            _tool.Active = true;

            SetDefaultValue();

            _hostModule.MainModule.MapMode = Common.Map.MapMode.SelectZone;
        }

        private bool CheckWidth(ToolModificationGeometry toolModificationGeometry)
        {
            return ((toolModificationGeometry as ToolModificationSquare).Width >= 0.5);
        }


        /// <summary>
        /// Presets a locked 50-wide square at angle 0, so creation places exactly this shape;
        /// Cancel reapplies it once nothing is left to cancel.
        /// </summary>
        private void SetDefaultValue()
        {
            _tool.WidthFixed = true;
            _tool.Width = 50;
            _tool.AngleFixed = true;
            _tool.Angle = 0;
        }

        /// <summary>
        /// Undoes Start in reverse, unsubscribing before disposing and clearing the field so
        /// IsActive becomes false.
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
            // When the cancel left nothing more to cancel, the defaults are restored for the next
            // creation.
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
        /// Adds the current square to the active sheet as a GeoObject with the given id, a visible
        /// label and the sheet's id as label style; CanValidate is not checked here.
        /// </summary>
        public void Validate(Guid mapObjectId)
        {
            var square = _tool.GetCurrent();
            var geoObject = new GeoObject(mapObjectId, square) { LabelVisible = true, IdLabelStyle = _hostModule.MapEngine.Content.Map.ActiveSheet.Id };
            _hostModule.MapEngine.Content.Map.ActiveSheet.Add(geoObject);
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
                    // The tool is written only when it differs, so a width that came from the
                    // tool's notification is not pushed back into it.
                    if (_tool.Width != value)
                    {
                        _tool.Width = value;
                    }
                    OnPropertyChanged("Width");
                }
            }
        }

        private double _area;
        private bool _areaToolChanged;

        /// <summary>
        /// A user-entered area sets the side to its square root, while an area reported by the tool
        /// is only recorded; an unchanged value just clears the flag.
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
                        // Example: an area of 400 sets Width to sqrt(400) = 20.
                        Width = Math.Sqrt(value);
                    }
                    else
                    {
                        _areaToolChanged = false;
                    }
                    // The stored area is read back from the tool rather than taken from the
                    // request, so it matches the square the tool actually holds.
                    _area = _tool.Area;
                    OnPropertyChanged("Area");
                }
                else
                    _areaToolChanged = false;
            }
        }
    }
}
