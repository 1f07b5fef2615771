/*
 * Picks a harvest year to add. LoadData asks AvailableLookupHarvestYearDataProvider for work-usage
 * harvest years, takes the one with the highest YearId, and makes it both CurrentEntity and
 * AddingHarvestYear. When a HarvestYearView Id changes, for instance through the lookup whose
 * filter the Initialize handler fills with matching settings, the new Id is resolved through the
 * same provider and AddingHarvestYear is replaced by a copy of its fields. The module is built
 * with the ReadOnly option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.HarvestYear
{
    public class AddHarvestYearModule : UIItemModule<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView>
    {
        #region Attributes

        #region Public Attributes

        private Lanlavik.PV.Common.List.HarvestYear.HarvestYear _addingHarvestYear;
        public Lanlavik.PV.Common.List.HarvestYear.HarvestYear AddingHarvestYear
        {
            get { return _addingHarvestYear; }
            set { _addingHarvestYear = value; }
        }

        #endregion

        private static UIModuleOption[] Options = new UIModuleOption[]
        {
            UIModuleBaseOptions.ReadOnly
        };

        #endregion

        #region Construtor

        public AddHarvestYearModule()
            : base(Options)
        {
            // Both events belong to static objects: HarvestYearView.IdProperty, and the
            // LookupEvents entry keyed by it. Each module instance therefore adds its own handlers
            // there, and those handlers see Id changes from any HarvestYearView.
            HarvestYearView.IdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, Guid>>(IdProperty_Changed);
            AvailableLookupHarvestYearModule.LookupEvents[HarvestYearView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<AvailableLookupHarvestYearFilter>>(AddHarvestYearModule_Initialize);
        }
        private void AddHarvestYearModule_Initialize(object sender, InitializeLookupModuleEventArgs<AvailableLookupHarvestYearFilter> e)
        {
            // This mirrors the filter that LoadData builds, so the lookup offers the same
            // work-usage harvest years. ShowOnlyLastHarvestYear is not set here and keeps whatever
            // value the lookup's filter already has.
            e.Params.FarmIds = null;
            e.Params.LoadingLevel = LoadingLevel.LookupHarvestYear;
            e.Params.HarvestYearUsage = HarvestYearUsage.Work;
        }

        #endregion

        #region Methods
        public void LoadData()
        {
            BusinessResult businessResult;
            AvailableLookupHarvestYearFilter filter = new AvailableLookupHarvestYearFilter();
            filter.FarmIds = null;
            filter.LoadingLevel = LoadingLevel.LookupHarvestYear;
            filter.HarvestYearUsage = HarvestYearUsage.Work;
            // Only this flag comes from the default filter settings: DisplayOnlyVisibleInList is
            // reused as ShowOnlyLastHarvestYear.
            filter.ShowOnlyLastHarvestYear = PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList;

            IEnumerable<LookupHarvestYear> harvestYearList = this.InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntities(filter, out businessResult);
            if (harvestYearList != null)
            {
                LookupHarvestYear lastYear;
                // Sorting ascending by YearId and taking the last item picks the highest YearId,
                // so YearIds 5, 7 and 6 give 7. An empty list yields null, and a null list skips
                // this block. In both cases CurrentEntity and AddingHarvestYear stay as they were.
                harvestYearList = harvestYearList.OrderBy(i => i.YearId);
                lastYear = harvestYearList.LastOrDefault();
                if (lastYear != null)
                {
                    CurrentEntity = new Lanlavik.PV.Common.List.HarvestYear.HarvestYear();
                    CurrentEntity.Id = lastYear.Id;
                    CurrentEntity.IsVisible = lastYear.IsVisible;
                    CurrentEntity.YearId = lastYear.YearId;

                    // Here AddingHarvestYear refers to the same object as CurrentEntity, unlike in
                    // IdProperty_Changed, which builds a separate object.
                    AddingHarvestYear = CurrentEntity;
                }
            }
        }
        private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.List.HarvestYear.HarvestYear, HarvestYearView, Guid> e)
        {
            // If the new Id resolves to no harvest year, AddingHarvestYear keeps its previous
            // value. This handler does not change CurrentEntity.
            LookupHarvestYear localHarvestYear = this.InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            if (localHarvestYear != null)
            {
                AddingHarvestYear = new Lanlavik.PV.Common.List.HarvestYear.HarvestYear()
                {
                    Id = localHarvestYear.Id,
                    YearId = localHarvestYear.YearId,
                    IsVisible = localHarvestYear.IsVisible
                };
            }
        }

        #endregion
    }
}
