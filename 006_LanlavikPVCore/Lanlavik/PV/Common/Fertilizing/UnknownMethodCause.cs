namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Why no fertilizing method is known for a plot.</summary>
    public enum UnknownMethodCause
    {
        NoUnknownMethodCause
    }
}
