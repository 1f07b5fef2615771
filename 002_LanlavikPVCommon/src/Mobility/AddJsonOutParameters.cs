using System;
using System.IO;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// A package of JSON to send to a device, kept with its synchronisation under its number and concept.
    /// </summary>
    public class AddJsonOutParameters
    {
        public Stream Json { get; set; }

        public Guid SyncDeviceHistoryId { get; set; }

        public int PackageNumber { get; set; }

        public string ConceptName { get; set; }
    }
}
