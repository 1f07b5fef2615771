using System;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// A package of the JSON sent to a device: its synchronisation, its number and its concept.
    /// </summary>
    public class GetJsonOutParameters
    {
        /// <summary>Id of the device synchronisation (PV.SyncDeviceHistory).</summary>
        public Guid SdhId { get; set; }

        public int PackageNumber { get; set; }

        public string ConceptName { get; set; }
    }
}
