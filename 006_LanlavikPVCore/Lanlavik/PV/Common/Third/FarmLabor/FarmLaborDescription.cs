using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Description of a farm labor.</summary>
    public class FarmLaborDescription
    {
        /// <summary>Personal identification number.</summary>
        public string Identification { get; set; }

        public FarmLaborKinds FarmLaborKind { get; set; }

        /// <summary>The farm group the farm labor belongs to.</summary>
        public Guid FarmGroupId { get; set; }

        public short IsVisible { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        /// <summary>End of validity of the farm labor's certificate.</summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>Date the certificate was delivered.</summary>
        public DateTime? DeliveryDate { get; set; }

        /// <summary>Who delivered the certificate.</summary>
        public string DeliveryName { get; set; }

        /// <summary>Number in the official register of phytosanitary operators (ROPO).</summary>
        public string ROPONumber { get; set; }

        public int? Order { get; set; }

        /// <summary>The farms the farm labor works on, as synchronised.</summary>
        public List<Guid> SyncFarmIds { get; set; }
    }
}
