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
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        All = 12,
        Create = 13,
        Creation = 14,
        Input = 15,
        Modification = 16,
        ActionDeleted = 20,
        Change = 21,
        EntityAdd = 22,
        EntityChange = 23,
        Local = 24,
        New = 17,
        Refresh = 18,
        Reset = 19,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        DeleteAction = Delete,
        DeleteObject = Delete,
        DontSaveObject = 25,
        Insertion = Add,
        NoChange = None,
        Suppression = Delete,
        none = None,
        user = 26,
        /// <summary>The spreading unit filter's name of a city added (its cache is then reloaded).</summary>
        Created = Added,
        // The plot screen's names: the new entities and the new crops a save made, told to the other screens apart
        // (numbers chosen past the others), and plots deleted.
        NewEntity = 27,
        NewCrop = 28,
        DeletePlots = Delete,
        /// <summary>The reference data were updated (the referential update; number chosen).</summary>
        Reference = 29
    }
}
