namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Contract of the log stream service (PVLogStreamService): the traces of the fertilisation engine.
    /// </summary>
    public interface IPVLogStreamService
    {
        /// <summary>The fertilisation engine's trace of the current user, as a stream.</summary>
        PVLogStreamResponse GetFertiTrace(PVLogStreamParameters pvLogParameters);
    }
}
