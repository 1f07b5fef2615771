// Stand-in for the maker's framework class Lanlavik.Progiciel.Data.Licence.GetLicenceResponse: the licence service's answer (the licence file, its use, the outcome).
using System;
using System.IO;
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Data.Licence
{
    public class GetLicenceResponse
    {
        /// <summary>The licence file; null when the service gives none.</summary>
        public Stream Stream { get; set; }

        public string DateOfLastUse { get; set; }

        public DateTime SystemDate { get; set; }

        public bool Updated { get; set; }

        public byte[] UsedVolumes { get; set; }

        public BusinessResult Br { get; set; } = new BusinessResult();
    }
}
