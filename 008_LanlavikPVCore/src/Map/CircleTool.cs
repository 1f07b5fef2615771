/*
 * Wraps a ToolCircle so a UI can draw and edit one circle on the host module's map, and exposes
 * its state as bindable properties through INotifyPropertyChanged. Start builds the tool and
 * registers it with the tool manager. It then sets a fixed radius of 100 and switches the map to
 * creation mode; Stop undoes these steps in reverse and returns the map to action mode. Tool
 * property changes flow into IsCreating, IsModifying, CanMove, CanResize, Radius and Area, while
 * the Radius and Area setters write values back to the tool. Cancel, Validate and the Radius and
 * Area setters use _tool, so they expect Start to have run and Stop not yet.
 */
using System;
using System.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.Modification;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map
{
    public class CircleTool : INotifyPropertyChanged
    {
        /**
		 * Classe de l'outil de création de cercle
		 * 
		 * */
        private readonly IMapModule _hostModule;
        private ToolCircle _tool;
        private bool _isModifying;
        private bool _canMove;
        private bool _canResize;
        /// <summary>
        /// Set when the tool itself reports a new area, so the Area setter skips recomputing the
        /// radius; it is cleared again by that setter.
        /// </summary>
        private bool _areaToolChanged;
        private double _radius;
        private double _area;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propname)
        {
            // The event is raised only when at least one handler is attached.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Starts true so bindings see creation mode before the tool reports any state.
        /// </summary>
        private bool _isCreating = true;
        public bool IsCreating
        {
            get
            {
                return _isCreating;
            }
            private set
            {
                if (_isCreating == value)
                    return;
                _isCreating = value;
                OnPropertyChanged("IsCreating");
            }
        }

        public bool IsModifying
        {
            get
            {
                return _isModifying;
            }
            private set
            {
                if (_isModifying == value)
                    return;
                _isModifying = value;
                OnPropertyChanged("IsModifying");
            }
        }

        public bool CanMove
        {
            get
            {
                return _canMove;
            }
            private set
            {
                if (_canMove == value)
                    return;
                _canMove = value;
                OnPropertyChanged("CanMove");
            }
        }

        public bool CanResize
        {
            get
            {
                return _canResize;
            }
            private set
            {
                if (_canResize == value)
                    return;
                _canResize = value;
                OnPropertyChanged("CanResize");
            }
        }

        private void Tool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "State":
                    // The two flags are always opposite: the Waiting state means a circle exists
                    // and is being modified.
                    IsCreating = _tool.State != ToolCircle.States.Waiting;
                    IsModifying = _tool.State == ToolCircle.States.Waiting;

                    // Once creation ends, the radius is unlocked so the drawn circle can be
                    // resized by hand.
                    if (IsCreating == false)
                    {
                        // Radius config
                        _tool.RadiusFixed = false;
                    }
                    break;
                case "CurrentZoneOver":
                    CanMove = _tool.CurrentZoneOver == ToolModificationCircle.Zones.Pos;
                    // Every zone other than Pos and None counts as a resize handle.
                    CanResize = (_tool.CurrentZoneOver != ToolModificationCircle.Zones.Pos) && (_tool.CurrentZoneOver != ToolModificationCircle.Zones.None);
                    break;
                case "Radius":
                    // Goes through the Radius setter, which sees the tool already holds this value
                    // and only raises the notification.
                    Radius = _tool.Radius;
                    break;
                case "Area":
                    // The flag must be set before assigning Area, or the setter would recompute
                    // and push back a radius.
                    _areaToolChanged = true;
                    Area = _tool.Area;
                    break;
            }
        }

        public CircleTool(IMapModule hostModule)
        {
            _hostModule = hostModule;
        }

        public bool IsActive
        {
            // True only between Start and Stop.
            get { return _tool != null; }
        }

        public void Start()
        {
            _tool = new ToolCircle(_hostModule.ToolManager)
            {
                CancelKey = 0,
                CancelAllKey = 0,
                ValidateKey = 0
            };
            _tool.PropertyChanged += Tool_PropertyChanged;
            // CheckRadius feeds into the tool's IsValid, which CanValidate reads.
            _tool.IsValidAdditionalCheck = CheckRadius;
            _hostModule.ToolManager.Add(_tool);
            _tool.Active = true;
            // Defaults are applied after activation, so each new session starts with a fixed
            // radius of 100.
            SetDefaultValue();
            _hostModule.MainModule.MapMode = MapMode.Creation;
        }

        private bool CheckRadius(ToolModificationGeometry toolModificationGeometry)
        {
            ToolModificationCircle circle = toolModificationGeometry as ToolModificationCircle;

            // Check radius conditions validity
            if (circle.Radius < 0.5) return false;
            // A radius of 0.4 is rejected and a radius of 0.5 is accepted.
            return true;
        }

        private void SetDefaultValue()
        {
            _tool.RadiusFixed = true;
            _tool.Radius = 100;
        }

        public void Stop()
        {
            // The tool is deactivated, removed, unsubscribed and disposed before the field is
            // cleared, which makes IsActive false again.
            _tool.Active = false;
            _hostModule.ToolManager.Remove(_tool);
            _tool.PropertyChanged -= Tool_PropertyChanged;
            _tool.Dispose();
            _tool = null;
            _hostModule.MainModule.MapMode = MapMode.Action;

        }

        public bool CanCancel()
        {
            return _tool.IsCancelPossible;
        }

        public void Cancel()
        {
            _tool.Cancel();
            // When nothing is left to cancel, the fixed radius of 100 from Start is restored.
            if (!_tool.IsCancelPossible)
            {
                SetDefaultValue();
            }
        }

        public void CancelAll()
        {
            // The host's edit is cancelled before the tool's own state.
            _hostModule.CancelEdit();
            _tool.CancelAll();
        }

        public bool CanValidate()
        {
            // IsActive is checked first so this can be called before Start without touching a null
            // tool.
            return IsActive && _tool.IsValid;
        }

        public void Validate(Guid mapObjectId)
        {
            var circle = _tool.GetCurrent();
            // The label style id is the id of the active sheet, the same sheet the object is added
            // to.
            var go = new GeoObject(mapObjectId, circle)
            {
                LabelVisible = true,
                IdLabelStyle = _hostModule.MapEngine.Content.Map.ActiveSheet.Id
            };
            _hostModule.MapEngine.Content.Map.ActiveSheet.Add(go);
        }

        public double Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                // The equality checks here and below stop an endless exchange of updates between
                // this wrapper and the tool.
                if (_radius == value)
                    return;
                _radius = value;
                if (_tool.Radius != value)
                {
                    _tool.Radius = value;
                }
                OnPropertyChanged("Radius");
            }
        }

        public double Area
        {
            get
            {
                return _area;
            }
            set
            {
                // Redondance
                if (_area == value)
                {
                    // An unchanged value still clears the flag, so a stale flag cannot block the
                    // next edit made by the user.
                    _areaToolChanged = false;
                    return;
                }
                // Update radius if it has not been updated by the map (and so by the tool)
                if (!_areaToolChanged)
                {
                    // An area typed by the user becomes a radius of sqrt(A/π); for example
                    // 31415.93 gives about 100.
                    Radius = Math.Sqrt(value / Math.PI);
                }
                else
                {
                    _areaToolChanged = false;
                }

                // The stored area is read back from the tool after the radius update, not taken
                // from the value passed in.
                _area = _tool.Area;
                OnPropertyChanged("Area");
            }
        }
    }
}
