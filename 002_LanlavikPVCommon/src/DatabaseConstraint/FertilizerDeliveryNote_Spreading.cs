namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FertilizerDeliveryNote_Spreading, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FertilizerDeliveryNote_Spreading
    {
        public const string FK_FertilizerDeliveryNote_Spreading_Crop_CropId = "FK_FertilizerDeliveryNote_Spreading_Crop_CropId";
        public const string FK_FertilizerDeliveryNote_Spreading_Plot_PlotId = "FK_FertilizerDeliveryNote_Spreading_Plot_PlotId";
    }
}
