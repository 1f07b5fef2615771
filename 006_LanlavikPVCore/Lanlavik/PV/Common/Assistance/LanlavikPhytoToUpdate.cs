using System;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>A publisher's phyto product replaced by another: the old one, the new one, and the domain's own product
    /// pointing to the old one.</summary>
    public class LanlavikPhytoToUpdate
    {
        public Guid OldId { get; set; }

        public string OldName { get; set; }

        public Guid NewId { get; set; }

        public string NewName { get; set; }

        public Guid? DomainPhytoId { get; set; }

        public string DomainPhytoName { get; set; }

        /// <summary>True when the user chose to update this product.</summary>
        public bool? IsChecked { get; set; }
    }
}
