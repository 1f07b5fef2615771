namespace Lanlavik.PV.Core.UITestUtils
{
    /// <summary>
    /// The positions of a PV table's base columns in a row of its <c>select *</c>, as the load tests read them: the id
    /// first (PV.MapObject's column list, as its DAL inserts it: Id, DomainId, SheetId...).
    /// </summary>
    public enum ColumnsBase
    {
        EId = 0
    }
}
