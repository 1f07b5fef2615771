namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table IEUnsubscriptionElement, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class IEUnsubscriptionElement
    {
        public const string FK_IEUnsubscriptionElement_Farm_FarmId = "FK_IEUnsubscriptionElement_Farm_FarmId";
        public const string FK_IEUnsubscriptionElement_HarvestYear_HarvestYearId = "FK_IEUnsubscriptionElement_HarvestYear_HarvestYearId";
    }
}
