using Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis;

namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Analysis.IrrigationWater;
    using Lanlavik.PV.Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysis;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// DeleteManager for <see cref="IrrigationWaterAnalysisView"/> 
    /// </summary>
    public class IrrigationWaterAnalysisDeleteManager: EntityDeleteManager<IrrigationWaterAnalysis, IrrigationWaterAnalysisView, Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IrrigationWaterAnalysisDeleteManager"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        public IrrigationWaterAnalysisDeleteManager(UIListModule<IrrigationWaterAnalysis, IrrigationWaterAnalysisView> module): base(module)
        {
            // Resource prefix for delete messages. It matches the prefix of the name resource used
            // in GetName.
            this.DeleteMessagesPath = "Core.Analysis.IrrigationWater";
        }

        /// <summary>
        /// Called to delete the Entities in the database.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="businessResult">The business result.</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The ids are passed to the service unchanged, and its result is handed back for the
            // base class to report.
            businessResult = ServiceProviderHelper<IInputIrrigationWaterAnalysisService>.Instance.DeleteIrrigationWaterAnalyzes(ids);
        }

        /// <summary>
        /// Gets the name for an entity.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>System.String.</returns>
        protected override string GetName(IrrigationWaterAnalysisView view)
        {
            // Name and analysis date fill the resource text. "{0:d}" gives the short date of the
            // current culture, and an empty string when the date is null.
            return Lanlavik.ApplicationResources.Instance.GetString("Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysisForm.IrrigationWaterAnalysisNameAndDate", view.Description.Name, string.Format(CultureInfo.CurrentCulture, "{0:d}", view.Description.AnalysisDate));
        }

        /// <summary>
        /// Called to update an entity view after delete has been done in database.
        /// </summary>
        /// <param name="view">The view.</param>
        protected override void UpdateEntityView(IrrigationWaterAnalysisView view)
        {
            // A null view is skipped without error.
            if (view != null)
            {
                if (view.Entity.Description.IsVisible)
                {
                    // Deleted analyses are hidden by this flag rather than removed from the list.
                    view.Entity.Description.IsVisible = false;
                }
                // The entity flag was changed directly, not through the view setter, so the change
                // is raised by hand for bound lists to refresh. It is raised even when the flag
                // was already false.
                IrrigationWaterAnalysisDescriptionView.IsVisibleProperty.RaiseProperty(view.Description);
            }
        }
    }
}
