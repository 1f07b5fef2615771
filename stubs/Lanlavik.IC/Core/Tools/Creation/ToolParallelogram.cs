// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Creation.ToolParallelogram: draws a parallelogram of
// two sides, an angle to the X axis and an angle at B (each fixed or not) around the point the user places; once placed
// it is in modification until validated.
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public class ToolParallelogram : ToolShapeCreation<ToolModificationParallelogram>
    {
        private States _state = States.Creation;

        public enum States
        {
            Creation,
            Modification
        }

        public ToolParallelogram(ToolManager toolManager)
            : base(toolManager, new ToolModificationParallelogram(toolManager.General.DefaultMapSrs))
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

        public double LengthA
        {
            get => Modification.LengthA;
            set => Modification.LengthA = value;
        }

        public bool LengthAFixed { get; set; }

        public double LengthB
        {
            get => Modification.LengthB;
            set => Modification.LengthB = value;
        }

        public bool LengthBFixed { get; set; }

        /// <summary>The angle of the side A-B to the X axis, in radians.</summary>
        public double Angle
        {
            get => Modification.Angle;
            set => Modification.Angle = value;
        }

        public bool AngleFixed { get; set; }

        /// <summary>The angle at B, in radians.</summary>
        public double AngleABC
        {
            get => Modification.AngleABC;
            set => Modification.AngleABC = value;
        }

        public bool AngleABCFixed
        {
            get => Modification.AngleABCFixed;
            set => Modification.AngleABCFixed = value;
        }

        /// <summary>The handle of the parallelogram the pointer is over.</summary>
        public ToolModificationParallelogram.Zones CurrentZoneOver { get; set; }

        /// <summary>The parallelogram drawn.</summary>
        public GeometryBase GetCurrent() => Modification.GetCurrentRef()?.Clone();

        protected override void OnPlaced() => State = States.Modification;

        protected override void OnCancelled() => State = States.Creation;
    }
}
