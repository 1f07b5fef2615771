// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolDistanceHelper: shows the distances from the points
// of reference its sources give (the geometry being drawn, the snapping); its setup takes those points once its sources
// give some, its reset command (once set up) takes them anew.
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Tools.DistanceHelper;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolDistanceHelper : Tool
    {
        public ToolDistanceHelper()
        {
            ResetCommand = new MapCommand(Reset, () => IsSetUp);
            SetupCommand.ExecuteAction = Reset;
            SetupCommand.CanExecuteFunc = () => !IsSetUp && SetupCommand.Sources.Any(source => source.GetPoints().Any());
        }

        /// <summary>Whether the helper took its points of reference.</summary>
        public bool IsSetUp { get; private set; }

        /// <summary>The distance (map units) the helper shows its guides at.</summary>
        public double Distance { get; set; }

        /// <summary>Where the helper takes its points of reference from.</summary>
        public SetupCommand SetupCommand { get; } = new SetupCommand();

        /// <summary>Takes the points of reference anew from the sources.</summary>
        public MapCommand ResetCommand { get; }

        /// <summary>The points the distances are shown from.</summary>
        public IReadOnlyList<Point2d> ReferencePoints { get; private set; } = new List<Point2d>();

        private void Reset()
        {
            ReferencePoints = SetupCommand.Sources.SelectMany(source => source.GetPoints()).ToList();
            IsSetUp = ReferencePoints.Count != 0;
        }
    }
}
