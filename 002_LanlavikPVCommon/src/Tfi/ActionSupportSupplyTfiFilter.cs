using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>Filter of the TFI rows of the actions' supplies a synchronisation sends (PV.ActionSupportSupplyTfi): the
    /// level of the filter tells the capture of the synchronisation (CaptureSync) from a plain load.</summary>
    public class ActionSupportSupplyTfiFilter : FilterBase
    {
    }
}
