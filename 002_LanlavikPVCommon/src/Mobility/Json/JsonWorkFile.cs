/*
 * Describes the work file that a synchronisation folder belongs to. Every member except
 * IsDiffHarvestYearCompleteData is a string, so ids, dates and version numbers arrive untyped and
 * any parsing is left to their readers.
 */
namespace Lanlavik.PV.Common.Mobility.Json
{
    /// <summary>A work file as the mobile synchronisation JSON carries it.</summary>
    public class JsonWorkFile
    {
        public string Activities { get; set; }

        public string ClientId { get; set; }

        public string ContextId { get; set; }

        public string CountryCode { get; set; }

        public string CurrencySymbol { get; set; }

        public string DataSetLabel { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// The only non-string member; it reads false when the JSON lacks it.
        /// </summary>
        public bool IsDiffHarvestYearCompleteData { get; set; }

        public string Name { get; set; }

        public string PbfDate { get; set; }

        public string PbfVersion { get; set; }

        public string PcAppCode { get; set; }

        public string PcAppName { get; set; }

        public string PcAppVersion { get; set; }

        public string ProjectionSystemId { get; set; }

        public string SurfaceUnitId { get; set; }

        public string SurfaceUnitName { get; set; }

        public string DeviceAppVersion { get; set; }

        public string DeviceName { get; set; }
    }
}
