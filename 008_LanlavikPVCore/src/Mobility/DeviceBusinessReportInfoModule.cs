/*
 * Builds a read-only view of a list of business logs. The constructor fills a BusinessReport with
 * a title, an image, and a subtitle and text chosen by isTechnicalReport. It also renders all the
 * logs into a flow document that is set on the current item. The ShowDetailedReport command is
 * enabled only when the list holds at least one log. When run, it sends the logs' TaskPVLogId
 * values to SyncUIHelper.ShowReport, together with the authenticated user's name and a date-time
 * flag. Any violations from a failed call are shown to the user.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Report;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Lanlavik.PV.Core.Mobility
{
    public class DeviceBusinessReportInfoModule : Lanlavik.Windows.Data.UIItemModule<Lanlavik.PV.Common.Report.BusinessReport, Lanlavik.PV.Core.Mobility.DeviceBusinessReportInfo.BusinessReportView>
    {
        /// <summary>
        /// Holds the same list reference the caller passed in. The static command handlers read it
        /// through e.EntityView.
        /// </summary>
        private List<BusinessLog> _businessLogs;

        /// <summary>
        /// The command is registered by name with static execute and can-execute handlers. Those
        /// handlers reach the module instance only through the event args.
        /// </summary>
        public static readonly ViewCommandProperty<DeviceBusinessReportInfoModule> ShowDetailedReportCommandProperty =
            new ViewCommandProperty<DeviceBusinessReportInfoModule>(nameof(ShowDetailedReportCommand), ShowDetailedReportCommandProperty_Execute, ShowDetailedReportCommandProperty_CanExecute);

        public ViewCommand ShowDetailedReportCommand
        {
            get { return GetValue(ShowDetailedReportCommandProperty); }
        }

        private static void ShowDetailedReportCommandProperty_Execute(object sender, Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<DeviceBusinessReportInfoModule> e)
        {
            // Repeats the CanExecute guard, so executing with a null or empty list does nothing.
            if (e.EntityView._businessLogs != null && e.EntityView._businessLogs.Any())
            {
                // The flag stays 0 unless one whole process argument equals "/R:SetSystemDateTime"
                // exactly. The comparison is case-sensitive, so "/r:setsystemdatetime" leaves it
                // at 0.
                short setSystemDateTimeFromLogDate = 0;

                string[] arguments = Environment.GetCommandLineArgs();
                if (arguments != null)
                {
                    foreach (var argument in arguments)
                    {
                        if (argument == "/R:SetSystemDateTime")
                        {
                            setSystemDateTimeFromLogDate = 1;
                        }
                    }
                }

                // Only each log's TaskPVLogId is sent. The user name is built as "First Last" with
                // invariant formatting; for example, first name A and last name B give "A B".
                var results = SyncUIHelper.ShowReport(e.EntityView._businessLogs.Select(item => item.TaskPVLogId).ToList(),
                    new UniqueFieldsParameters()
                    {
                        UserFullName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", Common.PVContextManager.AuthenticatedUser.FirstName,
                                            Common.PVContextManager.AuthenticatedUser.LastName),
                        SetSystemDateTime = setSystemDateTimeFromLogDate
                    }, Common.Printing.DocumentCodes.MobileDeviceResult, Common.Printing.ReportConceptKinds.MobileDeviceResult);

                // On failure the event is marked handled and the violations are displayed. On
                // success nothing more happens here.
                if (!results.IsSuccess)
                {
                    e.Handled = true;
                    Lanlavik.Windows.Data.UIBusinessResultHelper.ShowViolations(results, false);
                }
            }
        }

        /// <summary>
        /// The command is enabled exactly when the list is non-null and holds at least one log.
        /// </summary>
        private static void ShowDetailedReportCommandProperty_CanExecute(object sender, Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<DeviceBusinessReportInfoModule> e)
        {
            if (e.EntityView._businessLogs != null && e.EntityView._businessLogs.Any())
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        public DeviceBusinessReportInfoModule(List<BusinessLog> businessLogs, Boolean isTechnicalReport)
            : base(Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly)
        {
            _businessLogs = businessLogs;

            var report = new BusinessReport();

            report.ReportImageId = "IconeImageAssistantSmartPhone";
            report.Title = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.DeviceBusinessReportInfoForm.FormTitle");

            // isTechnicalReport only chooses which pair of resource strings fills SubTitle and
            // Text. The title and image are the same either way.
            if (isTechnicalReport)
            {
                report.SubTitle = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.DeviceBusinessReportInfoForm.TechnicalSubTitle");
                report.Text = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.DeviceBusinessReportInfoForm.TechnicalExplanationText");
            }
            else
            {
                report.SubTitle = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.DeviceBusinessReportInfoForm.SubTitle");
                report.Text = Lanlavik.ApplicationResources.Instance.GetString("Core.Mobility.DeviceBusinessReportInfoForm.ExplanationText");
            }

            CurrentEntity = report;
            // The flow document is built from the full log list and set on the current item, not
            // on the BusinessReport entity.
            CurrentItem.ReportDocument = FlowDocumentHelper.CreateFlowDocument(businessLogs);
        }
    }
}
