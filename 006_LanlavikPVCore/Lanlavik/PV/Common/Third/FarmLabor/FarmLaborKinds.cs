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
        None = 7
    }
}
