namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>A yes/no column of a printed table, stored as 1 or 0.</summary>
    public enum YesNo
    {
        No = 0,
        Yes = 1
    }
}
