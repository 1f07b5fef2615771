namespace Lanlavik.PV.Common
{
    /// <summary>Parameters of a request for a log stream.</summary>
    public class PVLogStreamParameters
    {
    }
}
