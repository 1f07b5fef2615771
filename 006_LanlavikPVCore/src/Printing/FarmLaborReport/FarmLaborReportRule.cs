/*
 * Maps a document code to the right it requires: the farm labor report code needs Read, and any
 * other code, null included, gets RightType.None.
 */
using System.Linq.Expressions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Printing.FarmLaborReport
{
    public static class FarmLaborReportRule
    {
        public static RightType GetDetailedRightType( string code )
        {
            return code == EnumHelper.GetDataValue( DocumentCodes.PrintingFarmLaborReport ) ? RightType.Read : RightType.None;
        }
    }
}
