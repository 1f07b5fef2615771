using System;

namespace Lanlavik.PV.Common.Third.Farm.OAD
{
    /// <summary>A contract of a farm's advice tool: the partner, the contract and the main technician.</summary>
    public class FarmOADTechnicianInfo
    {
        public Guid? PartnerId { get; set; }

        public Guid? ContractId { get; set; }

        public Guid MainTechnicianId { get; set; }

        public string Comment { get; set; }

        public Guid? SecondTechnicianId { get; set; }
    }
}
