/*
 * Supplies the lookup list of main plots. The data provider asks the parcels service for main
 * plots. When the user has creation rights on function "4", it puts a "created item" entry first.
 * It then filters the list for display by affected ids and farms. The module forces the filter's
 * plot kind to Main and loads through the provider. It turns business violations into an exception
 * and shows each plot by its name.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    using global::Lanlavik.Data;
    using global::Lanlavik.PV.Common;
    using global::Lanlavik.PV.Common.DataProvider;
    using global::Lanlavik.PV.Common.Import;
    using global::Lanlavik.PV.Common.Parcels.Plot;
    using global::Lanlavik.PV.Common.Right;
    using global::Lanlavik.PV.Core.Parcels;
    using global::Lanlavik.ServiceModel;
    using global::Lanlavik.Windows.Lookups;
    using global::Lanlavik.Windows.Rights;
    using System.Collections.Generic;
    using System.Linq;

    public class LookupMainPlotDataProvider : DataProviderBase<System.Guid, LookupMainPlot, LookupPlotFilter>
    {
        #region Fields

        /// <summary>
        /// Application-scoped description; the module resolves its provider instance through this.
        /// </summary>
        private static BusinessDataProviderDescription<LookupMainPlotDataProvider> _contextDescription = new BusinessDataProviderDescription<LookupMainPlotDataProvider>(ComponentModel.ObjectScope.Application);
        #endregion Fields

        #region Properties

        public new static BusinessDataProviderDescription<LookupMainPlotDataProvider> ContextDescription
        {
            get
            {
                return LookupMainPlotDataProvider._contextDescription;
            }
        }
        #endregion Properties

        #region Methods

        protected override IEnumerable<LookupMainPlot> LoadEntities(LookupPlotFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            LookupMainPlotCollection collection = new LookupMainPlotCollection();
            // The created-item entry is added before the service results, so it is always first in
            // the list. Its PlotId is parsed as a Guid from the string value of RecoImported.New.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
            {
                LookupMainPlot emptyCollection = new LookupMainPlot();
                emptyCollection.Name = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.AssoCreatedItem");
                emptyCollection.PlotId = new System.Guid(EnumHelperPV.StringValueOf(RecoImported.New));
                collection.Add(emptyCollection);
            }

            // businessResult comes only from this service call; the created-item entry never
            // contributes a violation.
            collection.AddRange(ServiceProviderHelper<ILoadParcelsService>.Instance.LoadMainPlots(parameters, out businessResult));
            return collection;
        }

        protected override IEnumerable<LookupMainPlot> GetDisplayableEntities(IEnumerable<LookupMainPlot> values, LookupPlotFilter parameters)
        {
            List<LookupMainPlot> displayed = new List<LookupMainPlot>();
            foreach (LookupMainPlot value in values)
            {
                // A plot passes this first test if it is not among AffectedIds (or no ids are
                // given), if it is the current plot, or if it is already selected. Example: plot A
                // listed in AffectedIds is hidden, unless A is CurrentPlotId or one of
                // SelectedKeys.
                if ((parameters.AffectedIds == null || !parameters.AffectedIds.Any() || !parameters.AffectedIds.Contains(value.PlotId)) ||
                    ((!GuidHelper.IsNullOrEmpty(parameters.CurrentPlotId) && parameters.CurrentPlotId == value.PlotId) ||
                    (parameters.SelectedKeys != null && parameters.SelectedKeys.Any() && parameters.SelectedKeys.Contains(value.PlotId))))
                {
                    // It must then belong to one of FarmIds or have no farm. FarmIds is read
                    // without a null check, so it must be set.
                    if (parameters.FarmIds.Contains(value.FarmId) || GuidHelper.IsNullOrEmpty(value.FarmId))
                    {
                        displayed.Add(value);
                    }
                }
            }

            return displayed;
        }
        #endregion Methods
    }

    public class LookupMainPlotModule : UICustomLookupModule<LookupMainPlotModule, LookupMainPlot, System.Guid, LookupPlotFilter>
    {
        #region Constructors

        public LookupMainPlotModule()
        {
        }
        #endregion Constructors

        #region Methods

        protected override LookupMainPlot KeyToEntity(System.Guid key)
        {
            return this.InstanceFor(LookupMainPlotDataProvider.ContextDescription).GetEntity(key);
        }

        protected override IEnumerable<LookupMainPlot> LoadEntities()
        {
            // Overwrites the plot kind on the shared filter entity before every load, so this
            // lookup only ever asks for main plots.
            this.Params.Entity.PVPlotKinds = PVPlotKinds.Main;

            global::Lanlavik.Data.BusinessResult result;
            var provider = this.InstanceFor(LookupMainPlotDataProvider.ContextDescription);
            var resultEntities = provider.GetEntities(this.Params.Entity, out result);

            // Ajout de la gestion des violations
            if (result.HasViolations())
            {
                // On violations the exception replaces the return, so callers never receive a
                // partial list.
                this.ThrowBusinessResult(result);
            }

            return resultEntities;
        }

        protected override string ViewToText(Windows.Data.EntityViewBase<LookupMainPlot> view)
        {
            // Display text is the plot name alone.
            return view.Entity.Name;
        }
        #endregion Methods
    }
}
