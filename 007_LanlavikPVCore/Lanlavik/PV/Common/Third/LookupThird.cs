using Lanlavik.PV.Common.Map.Representation;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupThird
    {
        public ThirdKind ThirdKind { get; set; }

        public Guid Id { get; set; }

        public bool IsVisible { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public object FarmLaborKind { get; set; }

        public ThirdCategories ThirdCategory { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string NationalIdentification { get; set; }

        public string CountryCodeISO { get; set; }

        public Aspect Aspect { get; set; }

        public string MobilePhone { get; set; }

        public object Category { get; set; }
    }
}
