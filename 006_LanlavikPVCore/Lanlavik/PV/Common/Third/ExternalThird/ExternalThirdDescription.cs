using System;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Description of an external third: its owner (company or farm group) and visibility.</summary>
    public class ExternalThirdDescription
    {
        public Guid? CompanyId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public ExternalThirdKind Kind { get; set; }

        public short IsVisible { get; set; }

        /// <summary>Spanish foreigner flag; null outside France.</summary>
        public bool? ExtranjeroId { get; set; }

        public string PoliceNumber { get; set; }

        public string ApprovalNumber { get; set; }
    }
}
