namespace PV.ExternalServices.Api.DataAccess.ParcelActivity.Activities;

internal sealed partial class GetInternalDeletedActivityIdsAdapter
{
    /// <summary>
    /// Builds the address of the removed activities, as the fields adapter does for the removed
    /// fields: "{ActivityV2}/removed?fromDateTime=yyyy-MM-ddTHH:mm:ssZ" (empty when no date).
    /// </summary>
    private string BuildGetDeletedActivityIdsUrl(DateTime? fromDateTime)
    {
        string from = fromDateTime?.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        return $"{appSettingsParcelActivityUrl.Value.ActivityV2}/removed?fromDateTime={Uri.EscapeDataString(from)}";
    }
}
