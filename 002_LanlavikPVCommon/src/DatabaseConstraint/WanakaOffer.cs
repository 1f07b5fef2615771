namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table WanakaOffer, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class WanakaOffer
    {
        public const string FK_WanakaOffer_Domain_DomainId = "FK_WanakaOffer_Domain_DomainId";
    }
}
