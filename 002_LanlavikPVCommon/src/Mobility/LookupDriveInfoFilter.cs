using System.IO;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>Which drives a drive lookup offers.</summary>
    public class LookupDriveInfoFilter
    {
        /// <summary>Only drives that are ready.</summary>
        public bool IsReadyDrive { get; set; }

        /// <summary>Only drives of this type (Unknown: any type).</summary>
        public DriveType DriveType { get; set; }

        /// <summary>Only drives of at least this size, in bytes.</summary>
        public long? MinimumTotalSpace { get; set; }

        /// <summary>Only drives whose label starts with this text.</summary>
        public string FilterValue { get; set; }
    }
}
