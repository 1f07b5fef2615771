using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Which partners the exchange export is offered for (PV.ExchangeExportSettings; 1 offered, 0 not).</summary>
    public class ExchangeExportSettings : SettingsBase
    {
        public Guid ThirdId { get; set; }

        public short IsFarmstar { get; set; }

        public short IsAirinov { get; set; }

        public short IsAbelio { get; set; }

        public short IsWanaka { get; set; }
    }
}
