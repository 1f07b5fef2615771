namespace Lanlavik.PV.Shared.Enums;

/// <summary>
/// Which fields a field read keeps according to their crop. Travels as a number between
/// GeofoliaConsent (013/014) and ParcelActivity (016/017/019); ParcelActivity persists and applies
/// it (017 FieldDataAccess builds the SQL from it), so its four values come first and keep 0-3; the
/// names only GeofoliaConsent sends follow.
/// </summary>
public enum CropFilter
{
    /// <summary>No filter on the crop.</summary>
    None = 0,

    /// <summary>Only the main crops.</summary>
    MainCrops = 1,

    /// <summary>Only fields that have a crop.</summary>
    AvailableOnly = 2,

    /// <summary>Only fields without a crop.</summary>
    NotAvailableOnly = 3,

    /// <summary>Fields and their crops.</summary>
    Crops = 4,

    /// <summary>Only fields whose crop is among the given crop ids.</summary>
    With_Crop_Id = 5,

    /// <summary>Only fields whose crop is not among the given crop ids.</summary>
    Without_Crop_Id = 6
}
