namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ActionWeather, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ActionWeather
    {
        public const string FK_ActionWeather_Action_ActionId = "FK_ActionWeather_Action_ActionId";
    }
}
