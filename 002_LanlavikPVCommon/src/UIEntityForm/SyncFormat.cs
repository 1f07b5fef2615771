using System;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>A format as synchronised: its id, the layout it holds and the level it was saved at.</summary>
    public class SyncFormat
    {
        public Guid FormatId { get; set; }

        public MainFormatState MainFormatState { get; set; }

        public PVContextLevel InfoLevel { get; set; }
    }
}
