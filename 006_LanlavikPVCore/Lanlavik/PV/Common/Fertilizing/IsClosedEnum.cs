namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Whether a fertilizing advice is closed (the number its IsClosed holds: 0 open, 1 closed).</summary>
    public enum IsClosedEnum
    {
        NotClosed = 0,
        Closed = 1
    }
}
