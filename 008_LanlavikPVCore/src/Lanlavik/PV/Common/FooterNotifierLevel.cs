namespace Lanlavik.PV.Common
{
    /// <summary>
    /// What a lookup's footer asks of the module through a FooterNotifierEventArgs.
    /// </summary>
    public enum FooterNotifierLevel
    {
        None = 0,
        /// <summary>May the footer's command run?</summary>
        CanExecute = 1,
        /// <summary>Run the footer's command.</summary>
        Execute = 2,
        /// <summary>May an entity be added?</summary>
        CanAdd = 3,
        /// <summary>Add an entity.</summary>
        Add = 4,
        /// <summary>An entity was added.</summary>
        Added = 5,
        /// <summary>The added entity is known (AddedEntityId).</summary>
        EntityAdded = 6,
        /// <summary>Select an entity.</summary>
        SelectEntity = 7,
        /// <summary>Is the add command shown?</summary>
        AddCommandVisibility = 8,
        /// <summary>May the user reach the add command?</summary>
        AddCommandAccess = 9,
        /// <summary>The entity is added with its parent.</summary>
        WithParent = 10,
        /// <summary>The entity is added without a parent.</summary>
        WithoutParent = 11,
        /// <summary>Save.</summary>
        Save = 12
    }
}
