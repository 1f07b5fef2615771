namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Concept handled by an import; its name completes the resource keys of the import log titles.
    /// </summary>
    public enum Concept
    {
        None = 0
    }
}
