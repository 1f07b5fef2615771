namespace Lanlavik.PV.Common.Task
{
    /// <summary>Order given to an entry of the import/export log by its nature.</summary>
    public enum TypeTrace
    {
        Technical = 1
    }
}
