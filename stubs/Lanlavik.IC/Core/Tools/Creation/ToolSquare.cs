// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Creation.ToolSquare: draws a square of a width and
// angle (each fixed or not) around the point the user places; once placed it is in modification until validated.
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public class ToolSquare : ToolShapeCreation<ToolModificationSquare>
    {
        private States _state = States.Creation;

        public enum States
        {
            Creation,
            Modification
        }

        public ToolSquare(ToolManager toolManager)
            : base(toolManager, new ToolModificationSquare(toolManager.General.DefaultMapSrs))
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

        public double Width
        {
            get => Modification.Width;
            set => Modification.Width = value;
        }

        public bool WidthFixed { get; set; }

        /// <summary>The angle of the sides to the X axis, in radians.</summary>
        public double Angle
        {
            get => Modification.Angle;
            set => Modification.Angle = value;
        }

        public bool AngleFixed { get; set; }

        /// <summary>The handle of the square the pointer is over.</summary>
        public ToolModificationSquare.Zones CurrentZoneOver { get; set; }

        /// <summary>The square drawn.</summary>
        public GeometryBase GetCurrent() => Modification.GetCurrentRef()?.Clone();

        protected override void OnPlaced() => State = States.Modification;

        protected override void OnCancelled() => State = States.Creation;
    }
}
