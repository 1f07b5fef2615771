using Lanlavik.IC.Common;

namespace Lanlavik.PV.Engine.Printing.Map
{
    /// <summary>A frame given by its centre (in the domain SRS), its rotation (radians) and its scale.</summary>
    public class View : ViewBase
    {
        public Point2d Pos { get; set; }

        public double AngleX { get; set; }

        public double AngleZ { get; set; }

        public double Scale { get; set; }
    }
}
