namespace Lanlavik.PV.Common.Transfert
{
    /// <summary>How the files of a task are carried.</summary>
    public enum TransportKind
    {
        None = 0,
        Api = 1
    }
}
