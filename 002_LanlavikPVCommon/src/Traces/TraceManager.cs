using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Common.Traces.BusinessResults;
using Lanlavik.PV.Common.Traces.Exceptions;
using Lanlavik.PV.Common.Traces.Tracer;

namespace Lanlavik.PV.Common.Traces
{
    /// <summary>
    /// Class dedicated to the management of the active traces.
    ///
    /// This class provides methods to write Business Result Details.
    /// </summary>
    public sealed class TraceManager
    {
        #region Private Fields

        private List<ITracer> tracers;

        #endregion

        #region Labels

        private const string StartOfLabel = "Début de";
        private const string EndOfLabel = "Fin de";
        private const string ExceptionEncountered = "Exception rencontrée";
        private const string BRErrorEncountered = "Erreur recontrée";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceManager"/> class for tracing.
        /// </summary>
        /// <param name="tracers">A collection of ITracers.</param>
        public TraceManager(List<ITracer> tracers)
        {
            // The list is kept, not copied, so tracers added later by the caller are used too.
            this.tracers = tracers;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the loader selected at the logger creation.
        /// </summary>
        public List<ITracer> Tracers
        {
            get
            {
                return this.tracers;
            }
        }
        #endregion

        /// <summary>
        /// Without tracers every write does nothing.
        /// </summary>
        public TraceManager() : this(new List<ITracer>())
        {
        }

        #region Public Methods

        /// <summary>
        /// Writes a message to the loaders.
        /// </summary>
        /// <param name="message">The message to write to the loaders.</param>
        public void WriteLine(string message)
        {
            // Tracers are called in list order; an exception in one stops the rest.
            foreach (ITracer tracer in this.tracers)
            {
                tracer.WriteLine(message);
            }
        }

        #endregion

        #region BusinessResult

        /// <summary>
        /// Writes the start of a method to the loaders.
        /// </summary>
        /// <param name="instance">The instance at the origin of the write.</param>
        /// <param name="caller">The method which made the method.</param>
        public void WriteMethodStart(object instance, [CallerMemberName] string caller = "")
        {
            // The caller name is filled in by the compiler with the calling member's name.
            this.WriteLine(StartOfLabel + " " + instance.GetType().Name + "." + caller);
        }

        /// <summary>
        /// Writes the end of a method to the loaders.
        /// </summary>
        /// <param name="instance">The instance at the origin of the write.</param>
        /// <param name="caller">The method which made the method.</param>
        public void WriteMethodEnd(object instance, [CallerMemberName] string caller = "")
        {
            this.WriteLine(EndOfLabel + " " + instance.GetType().Name + "." + caller);
        }

        /// <summary>
        /// Writes a Exception to the loaders.
        /// </summary>
        /// <param name="ex">The exception to display.</param>
        /// <param name="instance">The instance at the origin of the write.</param>
        /// <param name="caller">The method which made the method.</param>
        public void WriteException(Exception ex, object instance, [CallerMemberName] string caller = "")
        {
            // The instance must not be null because its type name is part of the line.
            this.WriteLine(ExceptionEncountered + " " + instance.GetType().Name + "." + caller + " \r\n " + ex.ToReadableString());
        }

        /// <summary>
        /// Writes a BusinessResult to the loaders.
        /// </summary>
        /// <param name="br">The businessResult to display.</param>
        /// <param name="instance">The instance at the origin of the write.</param>
        /// <param name="caller">The method which made the method.</param>
        public void WriteBusinessResult(Data.BusinessResult br, object instance, [CallerMemberName] string caller = "")
        {
            // Every violation of the result is listed, one per line, after the header.
            this.WriteLine(BRErrorEncountered + " " + instance.GetType().Name + "." + caller + " \r\n " + br.ToReadableString());
        }
        #endregion
    }
}
