namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Activities a licence can cover.
    /// </summary>
    public enum ActivityKinds
    {
        Viti
    }
}
