using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using System.Linq.Expressions;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.Data.Constants;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.SIEX
{
    public static class SiexDiagnosisRule
    {
        /// <summary>
        /// Initialize parameter default values from a farm list
        /// </summary>
        /// <param name="farmIds">all the farm ids to upload</param>
        /// <returns></returns>
        public static SiexDiagnosisParam InitializeParam(List<Guid>farmIds)
        {
            // Copies the list, so later changes to the caller's list do not affect the param. A
            // null farmIds throws here.
            SiexDiagnosisParam param = new SiexDiagnosisParam
            {
                FarmIds = new List<Guid>(farmIds)
            };
            
            DateTime now = DateTime.Now;
            // The default period is the last month, from one month ago up to today, using dates
            // only. For example, called on 15 March it gives 15 February to 15 March.
            param.StartingDate = now.AddMonths(-1).Date;
            param.EndingDate = DateTime.Now.Date;
            param.PeriodKindId = (int)PeriodKinds.Month;
            return param;
        }

        /// <summary>
        /// Check and fill business results from param's properties
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static BusinessResult Check(SiexDiagnosisParam param)
        {
            // check dates in case of standard period kind
            BusinessResult result = new BusinessResult();
            // A diagnosis accepts at most 10 farms. A null param or a null farm list skips this
            // check.
            if (param?.FarmIds?.Count > 10)
            {
                result.EntitiesRef[param].PropertiesRef["FarmIds"].Violations.Add(BusinessErrorKinds.FieldRef.DateToDate, BusinessViolationLevel.TechnicalError, "Core.SIEX.SiexDiagnosisInitForm.TooManyFarms");
            }

            // Dates are validated only for the standard period kind. Other kinds rely on the
            // preset dates.
            if (param?.PeriodKindId == (int)PeriodKinds.Standard)
            {
                // A missing date, or a start date later than the end date, flags both date fields.
                if (!param.StartingDate.HasValue || !param.EndingDate.HasValue || DateHelper.ComparesDates(param.StartingDate, param.EndingDate) == 1)
                {
                    // add error on standard period fields
                    result.EntitiesRef[param].PropertiesRef["StartingDate"].Violations.Add(BusinessErrorKinds.FieldRef.DateToDate, BusinessViolationLevel.TechnicalError, "Core.SIEX.SiexDiagnosisInitForm.InconsistentDates");
                    result.EntitiesRef[param].PropertiesRef["EndingDate"].Violations.Add(BusinessErrorKinds.FieldRef.DateToDate, BusinessViolationLevel.TechnicalError, "Core.SIEX.SiexDiagnosisInitForm.InconsistentDates");
                }
            }
            return result;
        }
    }
}
