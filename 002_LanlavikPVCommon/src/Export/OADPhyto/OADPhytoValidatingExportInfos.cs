using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Export.OADPhyto
{
    /// <summary>What the export of a crop-protection advice validation says of a farm and its technician.</summary>
    public class OADPhytoValidatingExportInfos
    {
        public string FarmCity { get; set; }

        public Guid FarmId { get; set; }

        public string FarmName { get; set; }

        public string FarmPostalCode { get; set; }

        public string FarmSiret { get; set; }

        public Guid TechnicianId { get; set; }

        public string TechnicianName { get; set; }
    }
}
