namespace Lanlavik.PV.Common.Advice
{
    /// <summary>Closing state the advices are filtered on.</summary>
    public enum AdviceCloseStates
    {
        None = 0,
        Opened = 1,
        Closed = 2,
        NotClosed = Opened
    }
}
