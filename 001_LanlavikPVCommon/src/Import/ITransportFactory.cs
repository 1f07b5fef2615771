using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Task;

namespace Lanlavik.PV.Common.Import
{
    #region Transport Factory class

    /// <summary>
    /// factory for transport
    /// </summary>
    public interface ITransportFactory
    {
        /// <summary>
        /// Gets the transport from the parameters
        /// </summary>
        /// <param name="parameters">the transport parameters</param>
        /// <returns>the transport from the parameters</returns>
        TransportBase GetTransport(TransportParametersBase parameters);
    }
    #endregion
}
