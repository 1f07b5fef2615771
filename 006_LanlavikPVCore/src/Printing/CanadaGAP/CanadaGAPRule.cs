/*
 * Decides whether a document code is one of the two CanadaGAP traceability printings, comparing it
 * with their string values from DocumentCodes.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing.CanadaGAP
{
    public static class CanadaGAPRule
    {
        public static bool HasRespectLabelRight( string code )
        {
            return code == DocumentCodes.PrintingCanadaGAPTraceabilityList.StringValueOf() || code == DocumentCodes.PrintingCanadaGAPHarvestTraceability.StringValueOf();
        }
    }
}
