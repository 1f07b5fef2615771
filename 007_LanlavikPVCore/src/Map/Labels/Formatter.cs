using System;
using System.Data;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Turns the columns of a label query record into one part of a map object's label.
    /// </summary>
    public abstract class Formatter : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Gives the text of this label part for the record, or null when there is nothing to show.
        /// </summary>
        public abstract string Format(IDataRecord record);

        /// <summary>
        /// Releases what the formatter holds; nothing by default.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// Dispose the current instance.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
