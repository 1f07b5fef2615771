using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Task;
using System;
using System.Collections.Generic;
using System.IO;

namespace Lanlavik.PV.Common.Import
{
    #region Abstract Class

    /// <summary>
    /// Transport implementation is based on a TransportBase
    /// </summary>
    public abstract class TransportBase
    {
        #region Events

        /// <summary>
        /// Occurred when data are received (only from Receive call)
        /// </summary>
        public event EventHandler<ReceiveEventArgs> ReceiveData;

        /// <summary>
        /// Raises the ReceiveData event
        /// </summary>
        /// <param name="datas">The datas receives</param>
        /// <param name="eachFileNeedsOneSession">true if each file needs its own session</param>
        internal void OnReceiveData(Dictionary<string, Stream> datas, bool eachFileNeedsOneSession)
        {
            // No event is raised without subscribers or for a null or empty set of files, so
            // receivers never see an empty batch.
            if (ReceiveData != null && datas != null && datas.Count > 0)
            {
                var e = new ReceiveEventArgs();
                e.Datas = datas;
                e.EachFileNeedsOneSession = eachFileNeedsOneSession;
                // Handlers run synchronously inside the transport's Receive, before it returns.
                ReceiveData.Invoke(this, e);
            }
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Receive the data from the server
        /// </summary>
        public abstract bool Receive(TaskPVLoggingManager loggingManager);

        /// <summary>
        /// Send the data from the server
        /// </summary>
        public abstract bool Send(Stream file, TaskPVLoggingManager loggingManager);

        /// <summary>
        /// Archive the data on the server
        /// </summary>
        public abstract bool Archive(string path);

        #endregion
    }

    #endregion

    #region Transport Factory class

    /// <summary>
    /// Implementation of the transport factory
    /// </summary>
    public class TransportFactory : ITransportFactory
    {
        #region Method

        /// <summary>
        /// Get an implementation of a TransportBase class
        /// </summary>
        /// <param name="parameters">the transport parameters</param>
        /// <returns>the TransportBase class implementation</returns>
        public TransportBase GetTransport(TransportParametersBase parameters)
        {
            // Only FTP and SFTP selections are tracked as events; file and HTTP transports are
            // created without tracing.
            TraceEventParameters traceParams = new TraceEventParameters();
            switch (parameters)
            {
                // Each parameter type maps to exactly one transport; an unrecognised type throws
                // ArgumentException.
                case FileTransportParameters fileTransportParametersBase:
                    return new FileTransport(parameters as FileTransportParameters);

                case FTPTransportParameters ftpParameterBase:
                    traceParams.SetProperty("Type de transport pour l'I/E : ", "FTP");
                    Trace.TrackEvent("Transport", traceParams);
                    return new FTPTransport(parameters as FTPTransportParameters);

                case HTTPTransportParameters httpParameterBase:
                    return new HTTPTransport(parameters as HTTPTransportParameters);

                case SFTPTransportParameters sFTPParameterBase:
                    traceParams.SetProperty("Type de transport pour l'I/E : ", "SFTP");
                    Trace.TrackEvent("Transport", traceParams);
                    return new SFTPTransport(parameters as SFTPTransportParameters);

                default:
                    throw new ArgumentException("TransportKind unknown");
            }
        }

        #endregion
    }

    #endregion
}
