namespace Lanlavik.PV.Engine.Tfi
{
    /// <summary>
    /// Whether the ministry web service takes a harvest year for signing TFI. The default value is none of
    /// these, so an unchecked year is not taken as supported (TfiManagerService).
    /// </summary>
    public enum TfiHarvestYearState
    {
        /// <summary>The service lists the year.</summary>
        Success = 1,

        /// <summary>The name MinistryWebService gives to Success.</summary>
        Ok = Success,

        /// <summary>The service answered with an error status or does not list the year.</summary>
        Error = 2,

        /// <summary>The service could not be reached or took too long.</summary>
        ServiceUnavailable = 3,

        /// <summary>The check itself failed (logged in place of the state).</summary>
        HarvestYearNotAvailable = 4
    }
}
