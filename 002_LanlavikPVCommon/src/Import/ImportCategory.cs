namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Category of an import/export (PV.IE.ImportCategoryId): the vendor's imports (1), the client's own (2), which the client
    /// saves in full with their instance rights, and the raw-data imports (3), shown only where the feature is on.
    /// </summary>
    public enum ImportCategory
    {
        Lanlavik = 1,
        Client = 2,
        RawData = 3
    }
}
