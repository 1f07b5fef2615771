namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>A drive offered in a lookup (for example to export to a removable drive).</summary>
    public class LookupDriveInfo
    {
        public int Id { get; set; }

        public string Letter { get; set; }

        public string VolumeLabel { get; set; }

        public long TotalSize { get; set; }
    }
}
