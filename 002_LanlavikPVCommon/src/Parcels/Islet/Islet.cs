using System;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>An islet (PV.Islet): a block of plots of a farm for a harvest year, with its PAC code and map object.</summary>
    public class Islet
    {
        public Guid Id { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public string Name { get; set; }

        /// <summary>Number of the islet in the farm (-1 when it is to be given).</summary>
        public int? Code { get; set; }

        /// <summary>Code of the islet as written in the PAC declaration.</summary>
        public string ANCode { get; set; }

        public string Comment { get; set; }

        /// <summary>Id of the city, as text; null or empty when none.</summary>
        public string CityId { get; set; }

        public Guid ImageId { get; set; }

        /// <summary>Map object drawing the islet; empty when it has none.</summary>
        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public PVIsletKinds PVIsletKind { get; set; }

        public Aspect Aspect { get; set; }

        /// <summary>Surface of the islet's drawing; null when not measured.</summary>
        public decimal? PlanSurface { get; set; }

        /// <summary>Declared surface of the islet.</summary>
        public decimal Surface { get; set; }

        public int? PACMotivationId { get; set; }

        public string PACMotivationJustification { get; set; }

        public string PACReferenceIsletNumber { get; set; }

        public bool? IsModifiedToExportOnTelepac { get; set; }

        /// <summary>A copy of the islet (its aspect is shared).</summary>
        public Islet Clone()
        {
            return (Islet)MemberwiseClone();
        }
    }
}
