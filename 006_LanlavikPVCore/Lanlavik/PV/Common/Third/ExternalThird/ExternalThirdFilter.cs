namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Filter of the external thirds: whose thirds are listed.</summary>
    public class ExternalThirdFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public ExternalThirdMode Mode { get; set; }

        /// <summary>The parts of the external thirds loaded.</summary>
        public ExternalThirdInfoLevels ExternalThirdInfoLevel { get; set; }

    }
}
