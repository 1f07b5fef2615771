namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table MapObject, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class MapObject
    {
        public const string FK_MapObject_ObjectBusinessKind_ObjectBusinessKindId = "FK_MapObject_ObjectBusinessKind_ObjectBusinessKindId";
        public const string FK_MapObject_Sheet_SheetId = "FK_MapObject_Sheet_SheetId";
    }
}
