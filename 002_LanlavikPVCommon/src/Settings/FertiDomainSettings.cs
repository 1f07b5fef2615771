using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Fertilisation settings of a domain (PV.FertiDomainSettings): whether the data entered are highlighted.</summary>
    public class FertiDomainSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public bool IsHighlightedDatas { get; set; }
    }
}
