namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The lock a table hint takes: none, row, page or table.
    /// </summary>
    public enum LockType
    {
        None,
        Row,
        Page,
        Table
    }
}
