namespace Lanlavik.PV.Common.Robot.DataManipulator
{
    /// <summary>
    /// What the data manipulation robot does to the entities of a concept.
    /// </summary>
    public enum DataManipulatorAction
    {
        /// <summary>Adds copies of entities.</summary>
        Add,
        /// <summary>Updates entities.</summary>
        Update,
        /// <summary>Deletes entities.</summary>
        Delete,
    }
}
