namespace Lanlavik.PV.Common.Third
{
    /// <summary>The kinds of events of a third.</summary>
    public enum ThirdEventKind
    {
        None = 0
    }
}
