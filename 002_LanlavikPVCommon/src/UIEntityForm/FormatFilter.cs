using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>Which formats to read: those of a form (IdForm) at a context level (vendor, domain or third).</summary>
    public class FormatFilter : FilterBase
    {
        public string IdForm { get; set; }

        public PVContextLevel PVContextLevel { get; set; }
    }
}
