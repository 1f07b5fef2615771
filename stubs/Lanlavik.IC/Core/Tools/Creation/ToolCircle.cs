// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Creation.ToolCircle: draws a circle of a radius (fixed
// or not) around the point the user places; once placed it waits to be modified and validated.
using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public class ToolCircle : ToolShapeCreation<ToolModificationCircle>
    {
        private States _state = States.Creation;

        public enum States
        {
            Creation,
            Waiting
        }

        public ToolCircle(ToolManager toolManager)
            : base(toolManager, new ToolModificationCircle(toolManager.General.DefaultMapSrs))
        {
        }

        public States State
        {
            get => _state;
            private set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public double Radius
        {
            get => Modification.Radius;
            set => Modification.Radius = value;
        }

        /// <summary>Whether the radius stays as set while the circle is drawn.</summary>
        public bool RadiusFixed { get; set; }

        /// <summary>The handle of the circle the pointer is over.</summary>
        public ToolModificationCircle.Zones CurrentZoneOver { get; set; }

        /// <summary>The circle drawn.</summary>
        public GeometryBase GetCurrent() => Modification.GetCurrentRef()?.Clone();

        protected override void OnPlaced() => State = States.Waiting;

        protected override void OnCancelled() => State = States.Creation;
    }
}
