using System;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Third.FarmLabor;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A third as listed in lookups: farm labourer, company labourer or external third (its category), with the
    /// category label shown and, for a farm labourer, its kind.</summary>
    public class LookupThird
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public string NationalIdentification { get; set; }

        public ThirdKind ThirdKind { get; set; }

        public short IsVisible { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public FarmLaborKinds FarmLaborKind { get; set; }

        public ThirdCategories ThirdCategory { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string CountryCodeISO { get; set; }

        public Aspect Aspect { get; set; }

        public string MobilePhone { get; set; }

        /// <summary>The label of the third's category, as shown in the list.</summary>
        public string Category { get; set; }
    }
}
