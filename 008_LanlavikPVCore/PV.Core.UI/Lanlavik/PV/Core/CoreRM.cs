namespace Lanlavik.PV.Core
{
    /// <summary>
    /// The client's texts the pages show, each read from the application's resources under its own name.
    /// </summary>
    public static class CoreRM
    {
        /// <summary>The API partner connector's button that checks for the partner's secret.</summary>
        public static string Right_APIPartnerConnector_Verify
        {
            get { return ApplicationResources.Instance.GetString(nameof(Right_APIPartnerConnector_Verify)); }
        }

        /// <summary>The API partner connector's button that generates a new secret.</summary>
        public static string Right_APIPartnerConnector_Generate
        {
            get { return ApplicationResources.Instance.GetString(nameof(Right_APIPartnerConnector_Generate)); }
        }
    }
}
