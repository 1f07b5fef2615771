namespace Lanlavik.PV.Shared.Infrastructure.Adapters
{
    /// <summary>
    /// Represents the configuration settings for rights URLs.
    /// </summary>
    public class AppSettingsRightUrl
    {
        /// <summary>
        /// Bound from the "Urls:Right" section; both URLs are required when the object is created.
        /// </summary>
        public static readonly string SectionName = "Urls:Right";

        /// <summary>
        /// Gets the base URL for the user.
        /// </summary>
        public required string User { get; init; }

        /// <summary>
        /// Gets the base URL for the rights.
        /// </summary>
        public required string Right { get; init; }
    }
}
