using System.Collections.Generic;

namespace Lanlavik.PV.Common.Robot.DataManipulator
{
    /// <summary>
    /// One concept to manipulate: its scope parameter and how many entities each action touches.
    /// </summary>
    public class DataManipulatorParam
    {
        /// <summary>Concept whose entities are manipulated.</summary>
        public Concept Concept { get; set; }

        /// <summary>Scope of the concept (one of the classes of the Parameter namespace), or null for concepts without one.</summary>
        public object Parameter { get; set; }

        /// <summary>Actions to run, in order, with the number of entities each one touches.</summary>
        public Dictionary<DataManipulatorAction, int> Actions { get; } = new Dictionary<DataManipulatorAction, int>();
    }
}
