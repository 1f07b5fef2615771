/*
 * Builds and updates treatment report objects in memory: Create fills a new pending report, and
 * the other methods append comment lines and set the state and end date.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Data.Treatment;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using System.Text;
using System.Reflection;

namespace Lanlavik.PV.Common
{
    public static class TreatmentReportHelper
    {
        public static TreatmentReport Create(int domainId, string title, EnumTreatmentType type, DateTime startDate)
        {
            TreatmentReport report = new TreatmentReport();
            TreatmentType reportType = new TreatmentType();
            // The enum's string value is parsed as a 16-bit integer with invariant culture, so it
            // must be numeric text.
            reportType.Id = Convert.ToInt16(EnumHelperPV.StringValueOf(type), CultureInfo.InvariantCulture);
            report.DomainId = domainId;
            report.TreatmentType = reportType;
            report.Id = Guid.NewGuid(); 
            report.TreatmentState = TreatmentState.Pending;
            report.StartDate = startDate;
            report.Title = title;
            report.ComputerName = Environment.MachineName;
            report.UserCode = ClientContext.Current.AuthenticatedUser.Login;
            // ToString(3) keeps major, minor and build, for example "5.2.1" from version 5.2.1.7.
            report.VersionApplication = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            return report;
        }

        public static void ModifyState(TreatmentReport report, TreatmentState state)
        {
            report.TreatmentState = state;
        }

        /// <summary>
        /// Adds one line per violation in the form "BusinessResult Error : kind - message"; a null
        /// result or one without violations leaves the comment unchanged.
        /// </summary>
        public static void AddErrorInComment(TreatmentReport report, BusinessResult br)
        {
            if (br != null && br.Violations.Count >= 1)
            {
                foreach (BusinessViolation violation in br.Violations)
                {
                    AddComment(report, string.Format(CultureInfo.InvariantCulture, "BusinessResult Error : {0} - {1}", violation.ErrorKind.ToString(CultureInfo.InvariantCulture), violation.Message));
                }
            }
        }

        /// <summary>
        /// Appends the new comment and a line break after the existing text, then stores the whole
        /// text back as a character array.
        /// </summary>
        public static void AddComment(TreatmentReport report, string comment)
        {
            StringBuilder newComment = new StringBuilder();
            newComment.Append(report.Comment);
            newComment.AppendLine(comment);
            report.Comment = newComment.ToString().ToCharArray();
        }

        /// <summary>
        /// Records the end date first, then the final state.
        /// </summary>
        public static void EndReport(TreatmentReport report, TreatmentState state, DateTime endDate)
        {
            report.EndDate = endDate;
            ModifyState(report, state);
        }
    }
}
