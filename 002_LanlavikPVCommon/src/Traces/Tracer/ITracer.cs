namespace Lanlavik.PV.Common.Traces.Tracer
{
    /// <summary>Interface de Trace.</summary>
    public interface ITracer
    {
        /// <summary>
        /// Ecrire un message dans la trace
        /// </summary>
        /// <param name="message"></param>
        void WriteLine(string message);
    }
}
