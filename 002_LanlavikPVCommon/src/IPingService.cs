namespace Lanlavik.PV.Common
{
    /// <summary>Contract of the ping service: tells a client that the service answers.</summary>
    public interface IPingService
    {
        bool Send();
    }
}
