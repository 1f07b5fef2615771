using System;

namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>A category of printed documents, with its order and its planned printing.</summary>
    public class DocumentCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }

        public short IsVisible { get; set; }

        public short IsReferential { get; set; }

        public DocumentCollection Documents { get; set; }

        public bool IsPlanificationActive { get; set; }

        public Guid? PlanificationHarvestYearId { get; set; }

        public DateTime PlanificationHour { get; set; }

        /// <summary>Code of the category (the publisher's categories are found by it).</summary>
        public string Code { get; set; }

        /// <summary>Id of the computed right a user needs to see the category; null when it needs none.</summary>
        public int? ComputedRightId { get; set; }

        public int DomainId { get; set; }

        /// <summary>Whether the category may be moved in the group printing's tree; null when not said.</summary>
        public bool? IsMovable { get; set; }
    }
}
