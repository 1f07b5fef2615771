/*
 * Holds one vine plot's columns as settable properties and offers two ways to copy them. CopyTo
 * writes this object's property values onto an existing instance by reflection, so the destination
 * ends up sharing the same notebook object. Clone builds a new instance with a shallow copy, then
 * gives it its own notebook object and activity list, so changes to the clone's notebook data
 * leave the source untouched.
 */
using System;
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A planted grape (vine plot, PV.PlantedGrape) as the queries name its columns.</summary>
    public class PlantedGrape
    {
        public System.Guid? ClaimId { get; set; }

        public System.Guid? CutKindId { get; set; }

        public int GrassingKindId { get; set; }

        public System.Guid? NamingId { get; set; }

        public System.Guid PlotId { get; set; }

        public System.Guid? RootstockId { get; set; }

        public Situation? SituationId { get; set; }

        public System.Guid? TrellisingKindId { get; set; }

        // The vine plot itself (the planted grape rule initialises and checks them).
        public System.Guid Id { get; set; }

        public System.Guid ObjectBusinessKindId { get; set; }

        public decimal Surface { get; set; }

        public decimal? PlanSurface { get; set; }

        public System.DateTime? SowingDate { get; set; }

        public System.DateTime? SnatchingDate { get; set; }

        public System.DateTime? OvergraftingDate { get; set; }

        public System.DateTime? FirstSheetDate { get; set; }

        public int? GapBetweenRows { get; set; }

        public int? GrassingGapBetweenRows { get; set; }

        public FrostProtectionKind FrostProtectionKindId { get; set; }

        public HailProtectionKind HailProtectionKindId { get; set; }

        public bool SexualConfusion { get; set; }

        public bool PFI { get; set; }

        public Cuaderno.CuadernoPlantedGrape CuadernoPlantedGrape { get; set; }

        public string CloneData { get; set; }

        public string Comment { get; set; }

        public int? CutKind { get; set; }

        public int? DeadVineFeetNumber { get; set; }

        public int? Density { get; set; }

        public string ManagementKind { get; set; }

        public Guid MapObjectId { get; set; }

        public string Name { get; set; }

        public int? RealVineFeetNumber { get; set; }

        public int? SpaceBetweenFeet { get; set; }

        public int? TrellisingKind { get; set; }

        public Guid? VarietyId { get; set; }

        public string VarietyName { get; set; }

        /// <summary>Copies every value of this planted grape onto the given one (the smartphone merge keeps the server's
        /// stored fields on the phone's object).</summary>
        public void CopyTo(PlantedGrape destination)
        {
            foreach (var property in typeof(PlantedGrape).GetProperties())
            {
                // Get-only or set-only properties would throw on GetValue or SetValue, and
                // indexers would need index arguments, so those properties are skipped.
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    // Reference values such as strings and CuadernoPlantedGrape are assigned as
                    // references, so both objects point at the same notebook instance afterwards.
                    // A null destination makes SetValue throw.
                    property.SetValue(destination, property.GetValue(this));
                }
            }
        }

        /// <summary>A copy of the planted grape (a copied or cut vine plot); its notebook data is a copy too.</summary>
        public PlantedGrape Clone()
        {
            // MemberwiseClone copies every field as it is, so the clone would otherwise share this
            // object's CuadernoPlantedGrape reference.
            var clone = (PlantedGrape)MemberwiseClone();
            // When there is no notebook data, the clone keeps the null copied above.
            if (CuadernoPlantedGrape != null)
            {
                // A new list is built from the activity ids, so adding or removing an id on the
                // clone does not change this object's list. A null list stays null. The other
                // notebook members are assigned as they are.
                clone.CuadernoPlantedGrape = new Cuaderno.CuadernoPlantedGrape
                {
                    GrassCoverActivityIds = CuadernoPlantedGrape.GrassCoverActivityIds == null ? null : new System.Collections.Generic.List<short>(CuadernoPlantedGrape.GrassCoverActivityIds),
                    CoverageWidth = CuadernoPlantedGrape.CoverageWidth,
                    FreeProjectionWidth = CuadernoPlantedGrape.FreeProjectionWidth,
                    CoveredDate = CuadernoPlantedGrape.CoveredDate,
                    InertCoveredDate = CuadernoPlantedGrape.InertCoveredDate
                };
            }
            return clone;
        }
    }
}
