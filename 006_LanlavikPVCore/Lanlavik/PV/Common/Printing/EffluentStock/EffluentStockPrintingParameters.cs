using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Common.Printing.EffluentStock
{
    /// <summary>
    /// The parameters of the printing of the effluent stocks of the chosen farms: the screen formats of the screen the
    /// printing is asked from, which the print screen opens its farm selection with.
    /// </summary>
    public class EffluentStockPrintingParameters : FarmSelectionPrintingParameters
    {
        /// <summary>The screen formats of the screen the printing is asked from.</summary>
        public MainFormatState MainFormatState { get; set; }
    }
}
