/*
 * Provides a Guid-keyed lookup list of reports, taking its entities from the session-scoped
 * LookupReportDataProvider and showing each one by its name. AddReportCommand lets the user create
 * a report in a modal dialog backed by a fresh InputReportModule. It notifies footer listeners
 * first at list level and then, once a new report is saved with an id, at add level.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.List;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class LookupReportModule : UICustomLookupModule<LookupReportModule,
        LookupReport, Guid, LookupReportFilter>
    {
        /// <summary>
        /// The command name is given as a string literal and matches the AddReportCommand property
        /// below.
        /// </summary>
        public static readonly ViewCommandProperty<LookupReportModule> AddReportCommandProperty =
            new ViewCommandProperty<LookupReportModule>("AddReportCommand", AddReportCommandProperty_Execute);

        public ViewCommand AddReportCommand
        {
            get { return GetValue(AddReportCommandProperty); }
        }

        protected override LookupReport KeyToEntity(Guid key)
        {
            return InstanceFor<LookupReportDataProvider>(LookupReportDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupReport> LoadEntities()
        {
            BusinessResult br;
            // Params.Entity serves as the filter for the provider, and the provider's business
            // result is checked before the entities are returned.
            IEnumerable<LookupReport> lookups = InstanceFor<LookupReportDataProvider>(LookupReportDataProvider.Description).
                GetEntities(Params.Entity, out br);
            CheckBusinessResult(br);
            return lookups;
        }

        protected override string ViewToText(EntityViewBase<LookupReport> view)
        {
            return view.Entity.Name;
        }

        protected override Guid EntityToKey(LookupReport entity)
        {
            return entity.Id;
        }

        private static void AddReportCommandProperty_Execute(object sender,
            ViewCommandExecutedEventArgs<LookupReportModule> e)
        {
            // One event args object is sent twice: first at List level, then changed to Add level
            // and given the new id.
            ReportFooterNotifierEventArgs reportFooterNotifierEventArgs = new ReportFooterNotifierEventArgs();
            reportFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.List;
            e.EntityView.InstanceFor<UINotifier<ReportFooterNotifierEventArgs>>
                (ListFooterNotifierDescriptions.ReportFooterNotifierDescription).Notify(reportFooterNotifierEventArgs);

            InputReportModule module = new InputReportModule();
            // A blank item is added before the detail form is bound, so the form's data context
            // already holds the new item.
            module.CurrentItems.Add();
            InputReportDetailForm inputReportDetailForm = new InputReportDetailForm();
            inputReportDetailForm.DataContext = module.CurrentItems;
            UIModalForm dialogForm = new UIModalForm(module,
                inputReportDetailForm, ApplicationResources.Instance.GetString("Core.Report.Report.NewReporTitle"));

            // The Add notification goes out only when the dialog returns Ok and the entity has a
            // non-empty id; otherwise listeners receive only the List notification.
            if (dialogForm.ShowDialog(false) == DialogResult.Ok
                && module.CurrentItems.CurrentItem.Entity.Id != Guid.Empty)
            {
                reportFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.Add;
                reportFooterNotifierEventArgs.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                e.EntityView.InstanceFor<UINotifier<ReportFooterNotifierEventArgs>>
                    (ListFooterNotifierDescriptions.ReportFooterNotifierDescription).Notify
                    (reportFooterNotifierEventArgs);
            }
        }
    }
}
