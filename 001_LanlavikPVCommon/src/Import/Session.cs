using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// A session of an import: the local folder where the files received for it are written.
    /// </summary>
    public class Session
    {
        public Guid Id { get; set; }

        public string FolderName { get; set; }
    }
}
