using System;
using System.ComponentModel;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Base for tools with a Start/Stop lifecycle and the standard dispose pattern.
    /// </summary>
    public abstract class ToolBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        /// <summary>
        /// Demarre l'outil
        /// </summary>
        public abstract void Start();
        /// <summary>
        /// Arrete l'outil
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Whether the tool's last action can be cancelled (none by default)
        /// </summary>
        public virtual bool CanCancel()
        {
            return false;
        }

        /// <summary>
        /// Cancels the tool's last action
        /// </summary>
        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Cancels all the tool's actions
        /// </summary>
        public virtual void CancelAll()
        {
        }

        /// <summary>
        /// Whether what the tool made can be validated (nothing by default)
        /// </summary>
        public virtual bool CanValidate()
        {
            return false;
        }

        ~ToolBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// disposing is false only when called from the finalizer, where managed members must not
        /// be touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, the finalizer is skipped so cleanup does not run twice.
            GC.SuppressFinalize(this);
        }
    }
}
