using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm.OAD
{
    /// <summary>The crop-protection advice tool contracts of a farm for a harvest year.</summary>
    public class FarmOAD
    {
        public Guid Id { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public List<FarmOADTechnicianInfo> TechnicianInfos { get; set; }
    }
}
