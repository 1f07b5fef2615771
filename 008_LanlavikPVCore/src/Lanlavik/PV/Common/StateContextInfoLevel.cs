namespace Lanlavik.PV.Common
{
    /// <summary>
    /// What happened to the entities a DataChangedNotifierEventArgs names.
    /// </summary>
    public enum StateContextInfoLevel
    {
        None = 0,
        Add = 1,
        Added = 2,
        Update = 3,
        Updated = 4,
        Modify = 5,
        Modified = 6,
        Delete = 7,
        Deleted = 8,
        Save = 9,
        /// <summary>Shown (the map module's copy of objects, viewed).</summary>
        View = 10,
        /// <summary>Nothing happened (None).</summary>
        Nothing = None,
        /// <summary>The company changed (the farm lookups start again from the server).</summary>
        CompanyChange = 11,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Change = Modify,
        Creation = Add,
        DeleteAction = Delete,
        DeleteObject = Delete,
        DontSaveObject = 12,
        Insertion = Add,
        NoChange = None,
        Suppression = Delete,
        none = None,
        user = 13
    }
}
