using Lanlavik.PV.Common.Third;

namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the FarmGroupThird iteration, set by the reporting request before the print.
    /// </summary>
    public class FarmGroupThirdIterationParameters : IterationParametersBase
    {
        /// <summary>
        /// 1 when the company external thirds are counted too.
        /// </summary>
        public short WithCompanyExternalThird { get; set; }

        public ThirdKinds ThirdKinds { get; set; }
    }
}
