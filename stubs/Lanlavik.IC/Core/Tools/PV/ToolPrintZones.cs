// Stand-ins for the maker's framework classes Lanlavik.IC.Core.Tools.PV.ToolFreePrintZone and ToolPredefPrintZone: draw
// the zone of the map to print, a rectangle (upright when north-oriented) around the point the user places; a free
// zone takes the width and height given (metres on the map), a predefined one the paper's size (metres) times the scale.
using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Creation;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.PV
{
    public class ToolFreePrintZone : ToolShapeCreation<ToolModificationFreePrintZone>
    {
        private States _state = States.Creation;
        private bool _isNorthOriented;

        public enum States
        {
            Creation,
            Modification,
            Edition
        }

        public ToolFreePrintZone(ToolManager toolManager)
            : base(toolManager, new ToolModificationFreePrintZone(toolManager.General.DefaultMapSrs))
        {
        }

        /// <summary>Creation until the zone is placed; then Edition, Modification while the zone is turned.</summary>
        public States State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>The width of the zone on the map.</summary>
        public double Width
        {
            get => Modification.LengthA;
            set => Modification.LengthA = value;
        }

        /// <summary>The height of the zone on the map.</summary>
        public double Height
        {
            get => Modification.LengthB;
            set => Modification.LengthB = value;
        }

        /// <summary>Whether the zone stays upright (north up): its angle is then 0.</summary>
        public bool IsNorthOriented
        {
            get => _isNorthOriented;
            set
            {
                _isNorthOriented = value;
                if (value)
                    Modification.Angle = 0;
                OnPropertyChanged(nameof(IsNorthOriented));
            }
        }

        /// <summary>The part of the zone the pointer is over.</summary>
        public ToolModificationFreePrintZone.Zones CurrentZoneOver { get; set; }

        /// <summary>Takes that parallelogram as the zone (its sides, angle and centre).</summary>
        public void SetGeometry(Parallelogram parallelogram)
        {
            Modification.LengthA = parallelogram.LengthA;
            Modification.LengthB = parallelogram.LengthB;
            Modification.Angle = _isNorthOriented ? 0 : parallelogram.Angle;
            Place((parallelogram.PointA.X + parallelogram.PointC.X) / 2, (parallelogram.PointA.Y + parallelogram.PointC.Y) / 2);
        }

        protected override void OnPlaced() => State = States.Edition;

        protected override void OnCancelled() => State = States.Creation;
    }

    public class ToolPredefPrintZone : ToolShapeCreation<ToolModificationPredefPrintZone>
    {
        private States _state = States.Creation;
        private bool _isNorthOriented;
        private double _paperWidth;
        private double _paperHeight;
        private double _scale;

        public enum States
        {
            Creation,
            Modification
        }

        public ToolPredefPrintZone(ToolManager toolManager)
            : base(toolManager, new ToolModificationPredefPrintZone(toolManager.General.DefaultMapSrs))
        {
        }

        /// <summary>Creation until the zone is placed, then Modification.</summary>
        public States State
        {
            get => _state;
            private set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>The paper's width, in metres.</summary>
        public double PaperWidth
        {
            get => _paperWidth;
            set
            {
                _paperWidth = value;
                Resize();
            }
        }

        /// <summary>The paper's height, in metres.</summary>
        public double PaperHeight
        {
            get => _paperHeight;
            set
            {
                _paperHeight = value;
                Resize();
            }
        }

        /// <summary>The denominator of the print's scale (1:Scale).</summary>
        public double Scale
        {
            get => _scale;
            set
            {
                _scale = value;
                Resize();
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>The width of the zone on the map (the paper's at the scale).</summary>
        public double Width => Modification.LengthA;

        /// <summary>The height of the zone on the map (the paper's at the scale).</summary>
        public double Height => Modification.LengthB;

        /// <summary>Whether the zone stays upright (north up): its angle is then 0.</summary>
        public bool IsNorthOriented
        {
            get => _isNorthOriented;
            set
            {
                _isNorthOriented = value;
                if (value)
                    Modification.Angle = 0;
                OnPropertyChanged(nameof(IsNorthOriented));
            }
        }

        /// <summary>The part of the zone the pointer is over.</summary>
        public ToolModificationPredefPrintZone.Zones CurrentZoneOver { get; set; }

        private void Resize()
        {
            Modification.LengthA = _paperWidth * _scale;
            Modification.LengthB = _paperHeight * _scale;
        }

        protected override void OnPlaced() => State = States.Modification;

        protected override void OnCancelled() => State = States.Creation;
    }
}
