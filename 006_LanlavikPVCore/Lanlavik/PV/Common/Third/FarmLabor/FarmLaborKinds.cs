namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Kind of farm labor.</summary>
    public enum FarmLaborKinds
    {
        NotSpecified = 0,
        Adviser = 1,
        Supplier = 2,
        Labour = 3,
        IsOwner = 4,
        Farmer = 5,
        /// <summary>The labor doing the field operations (the user's own farm labor the initialisation creates).</summary>
        FieldOperation = Labour,
        /// <summary>The farm's administrator, the labor the export writes as the farm's manager; number chosen.</summary>
        Administrator = 6,
        None = 7,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Undefined = NotSpecified,
        // The third lookup's filter tests and sets these as flags of one value (farmer, permanent, casual, other
        // labor): bits past the others.
        IsFarmer = 8,
        IsPermanent = 16,
        IsCasual = 32,
        IsOther = 64
    }
}
