using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A group of farms: its name, company, customer and the kind of client the organism has.</summary>
    public class FarmGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid CompanyId { get; set; }

        public string CustomerId { get; set; }

        public OrganismClientKinds OrganismClientKind { get; set; }
    }
}
