using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Tells the open screens, through a UINotifier, that the user changed settings of one kind: the settings as they
    /// now stand.
    /// </summary>
    public abstract class SettingsNotifierEventArgs<TSettings> : EventArgs
    {
        /// <summary>The settings as changed.</summary>
        public TSettings Settings { get; set; }
    }
}
