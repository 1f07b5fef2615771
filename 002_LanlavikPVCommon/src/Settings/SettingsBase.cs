using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Base of every settings entity: a settings row of one context level (vendor, domain or user),
    /// known by its SettingsId. A settings inherited from a lower level is given a new SettingsId so
    /// that saving it inserts a row at the requested level.
    /// </summary>
    public abstract class SettingsBase
    {
        /// <summary>Id of the settings row.</summary>
        public Guid SettingsId { get; set; }
    }
}
