namespace Lanlavik.PV.Common
{
    /// <summary>The kind of a moral third (legal entity).</summary>
    public enum MoralThirdKind
    {
        Undefined = 0,
        Farm = 1,
        BackOffice = 2,
        Customer = 3,
        None = 4,
        Partner = 5
    }
}
