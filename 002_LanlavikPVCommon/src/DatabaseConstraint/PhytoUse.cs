/*
 * Names the foreign keys of table PhytoUse; each value equals its constant's name, so a reported
 * constraint name matches exactly.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table PhytoUse, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class PhytoUse
    {
        /// <summary>
        /// The referenced table and the column are the last two parts of each name, for example
        /// Crop and CropCropId here.
        /// </summary>
        public const string FK_PhytoUse_Crop_CropCropId = "FK_PhytoUse_Crop_CropCropId";
        public const string FK_PhytoUse_Domain_DomainId = "FK_PhytoUse_Domain_DomainId";
        public const string FK_PhytoUse_Phyto_PhytoSupplyId = "FK_PhytoUse_Phyto_PhytoSupplyId";
        public const string FK_PhytoUse_Target_TargetId = "FK_PhytoUse_Target_TargetId";
        public const string FK_PhytoUse_TreatmentKind_TreatmentKindId = "FK_PhytoUse_TreatmentKind_TreatmentKindId";
        public const string FK_PhytoUse_Unit_DenominatorUnitId = "FK_PhytoUse_Unit_DenominatorUnitId";
        /// <summary>
        /// Two keys reference ZNTKind and differ only by column: ZNTAquaKindId or
        /// ZNTResidentKindId.
        /// </summary>
        public const string FK_PhytoUse_ZNTKind_ZNTAquaKindId = "FK_PhytoUse_ZNTKind_ZNTAquaKindId";
        public const string FK_PhytoUse_ZNTKind_ZNTResidentKindId = "FK_PhytoUse_ZNTKind_ZNTResidentKindId";
    }
}
