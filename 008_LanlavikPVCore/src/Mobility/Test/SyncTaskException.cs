using System;

using System.Runtime.Serialization;

namespace Lanlavik.PV.Core.Mobility.Test
{
    /// <summary>
    /// Report au niveau SynchroTask des remontées d'erreur pour la remémoraisation des Alertes
    /// </summary>
    [Serializable()]
    public class SyncTaskException : Exception
    {
        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="SyncTaskException"/>.
        /// </summary>
        public SyncTaskException() : base()
        {
        }
        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="SyncTaskException"/>.
        /// </summary>
        public SyncTaskException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="SyncTaskException"/>.
        /// </summary>
        public SyncTaskException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="SyncTaskException"/>.
        /// </summary>
        protected SyncTaskException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
