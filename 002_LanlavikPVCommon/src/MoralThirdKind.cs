namespace Lanlavik.PV.Common
{
    /// <summary>The kind of a moral third (legal entity).</summary>
    public enum MoralThirdKind
    {
        Undefined = 0,
        Farm = 1
    }
}
