using System;
using System.IO;

namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>What a SIEX CUE export sends: the farm whose community receives it and the CUE file's content.</summary>
    public class SIEXExportCUEParameters
    {
        public Guid FarmId { get; set; }

        public Stream Datas { get; set; }
    }
}
