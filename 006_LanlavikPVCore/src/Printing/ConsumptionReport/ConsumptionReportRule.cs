/*
 * Chooses the right level checked for a printing document: the products consumption code needs
 * ResultList, and every other document code needs Read.
 */
using System.Linq.Expressions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Printing.ConsumptionReport
{
    public static class ConsumptionReportRule
    {
        public static RightType GetDetailedRightType( LookupDocument document )
        {
            return document.Code == EnumHelper.GetDataValue( DocumentCodes.PrintingProductsConsumption ) ?  RightType.ResultList : RightType.Read;
        }
    }
}
