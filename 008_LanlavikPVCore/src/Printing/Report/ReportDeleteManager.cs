/*
 * Deletes reports chosen in a list module through the streaming report service. Before deleting,
 * FilterItemsToDelete keeps only views whose IsCustomOverrideRightType is Granted. DeleteEntities
 * sends the remaining ids in one call and returns the business result from the response. Each view
 * passed to UpdateEntityView adds its name to NameList.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using System;
using System.Collections.Generic;
using Lanlavik.Rights;
using System.ServiceModel;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Printing.Report
{
    public class ReportDeleteManager : EntityDeleteManager<Common.Printing.Report.Report, ReportView, Guid>
    {

        public ReportDeleteManager(Windows.Data.UIListModule<Common.Printing.Report.Report, ReportView> module)
            : base(module)
        {
            // Sets the path under which deletion messages are looked up.
            this.DeleteMessagesPath = "Core.Report";
        }

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            StreamResponse streamResponse = new StreamResponse();
            ReportIdsParametersBases reportDescription = new ReportIdsParametersBases();
            businessResult = new BusinessResult();
            // With an empty id list, no service call is made and the result is taken from the
            // freshly created StreamResponse.
            if (ids.Count > 0)
            {
                reportDescription.Ids = ids;
                streamResponse = ServiceProviderHelper<IInputReportStreamingService>.Instance.DeleteReports(reportDescription);
                streamResponse.Dispose();
            }
            businessResult = streamResponse.Br;
        }

        protected override string GetName(ReportView view)
        {
            return view.Entity.Name;
        }
        /// <summary>
        /// For example, a CustomData report whose customer kind is not NotRedistributed yields
        /// Forbidden and is dropped here. A NativeData report is always kept.
        /// </summary>
        protected override List<ReportView> FilterItemsToDelete(List<ReportView> deletedItems)
        {
            var ret = new List<ReportView>();
            foreach (var item in deletedItems)
            {
                if (item.IsCustomOverrideRightType == RightType.Granted)
                    ret.Add(item);
            }
            return ret;
        }

        protected override void UpdateEntityView(ReportView view)
        {
            // Adds the view's Name property, not Entity.Name as in GetName.
            this.NameList.Add(view.Name);
        }
    }
}
