namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table FertilizerDeliveryNote, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class FertilizerDeliveryNote
    {
        public const string FK_FertilizerDeliveryNote_Fertilizer_FertilizerId = "FK_FertilizerDeliveryNote_Fertilizer_FertilizerId";
        public const string FK_FertilizerDeliveryNote_Third_ProducerId = "FK_FertilizerDeliveryNote_Third_ProducerId";
        public const string FK_FertilizerDeliveryNote_Third_ReceiverId = "FK_FertilizerDeliveryNote_Third_ReceiverId";
    }
}
