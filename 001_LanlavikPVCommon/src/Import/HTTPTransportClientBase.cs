/*
 * Abstract HTTP client contract: Receive takes a parameter string and returns a response stream,
 * Send uploads a FileStream using HTTPTransportParameters and returns a string response.
 */
namespace Lanlavik.PV.Common.Import
{
    using System.IO;
    using Data;

    /// <summary>
    /// Base class for the Transport HTTP (client part)
    /// </summary>
    public abstract class HTTPTransportClientBase
    {
        /// <summary>
        /// Publicly settable result holder; this base class neither sets nor reads it.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }

        /// <summary>
        /// Receive file
        /// </summary>
        /// <param name="parameters">Http parameters</param>
        /// <returns>Stream containing the response</returns>
        public abstract Stream Receive(string parameters);

        /// <summary>
        /// Send file
        /// </summary>
        /// <param name="transportParameters">Settings of the HTTP upload file</param>
        /// <param name="fileStream">File to send</param>
        /// <returns>Stream containing the response</returns>
        public abstract string Send(HTTPTransportParameters transportParameters,FileStream fileStream);
    }
}
