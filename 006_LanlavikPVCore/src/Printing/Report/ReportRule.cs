/*
 * Checks that a report has a name, a version, a file name and a printing data kind. Each missing
 * value adds one Required error to a new BusinessResult, and every check runs whatever earlier
 * ones found.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class ReportRule
    {
        /// <summary>
        /// To check if mandatory fields are valued in Report.
        /// </summary>
        /// <param name="report">Report</param>
        /// <returns>business result data</returns>
        public BusinessResult CheckReportRequiredFields(Common.Printing.Report.Report report)
        {
            // A null report throws here rather than being recorded as a business error.
            ParameterHelper.CheckNullParameter( report, "Report" );
            var businessResult = new BusinessResult();

            //Name
            if ( string.IsNullOrEmpty( report.Name ))
            {
                // Null and "" both count as missing; a name made only of spaces passes.
                businessResult.AddError( () => report.Name, BusinessErrorKindsPV.FieldRef.Required, "Core.Report.Message.DataNameRequired" );
            }

            //Version
            if ( string.IsNullOrEmpty( report.Version )  )
            {
                businessResult.AddError( () => report.Version, BusinessErrorKindsPV.FieldRef.Required, "Core.Report.Message.DataVersionRequired" );
            }

            //FileName
            if ( string.IsNullOrEmpty( report.FileName ) )
            {
                businessResult.AddError( () => report.FileName, BusinessErrorKindsPV.FieldRef.Required, "Core.Report.Message.DataFileNameRequired" );
            }

            //PrintingDataKind
            if ( report.PrintingDataKind == PrintingDataKind.None)
            {
                // PrintingDataKind.None counts as no kind chosen, so a report must carry an
                // explicit kind.
                businessResult.AddError( () => report.PrintingDataKind, BusinessErrorKindsPV.FieldRef.Required, "Core.Report.Message.DataTypeRequired" );
            }

            return businessResult;
        }
    }
}
