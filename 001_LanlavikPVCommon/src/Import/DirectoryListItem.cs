using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An entry of a remote FTP folder listing.</summary>
    public class DirectoryListItem
    {
        public string Name { get; set; }

        public bool IsDirectory { get; set; }

        public DateTime CreationTime { get; set; }
    }
}
