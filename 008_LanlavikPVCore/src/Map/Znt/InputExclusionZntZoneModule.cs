/*
 * Runs the input screen for ZNT exclusion zones: it holds the business filter, loads the matching
 * zones through IInputExclusionZntZoneService, then preloads the farms those zones refer to.
 * LoadData is the entry point. It loads the filter once, asks the Manager to run its load (which
 * this module answers in Manager_LoadExecuted), and then fills the farm cache from the loaded
 * items. ExclusionZntZoneView casts its module to this type to reach the map sheet and the surface
 * unit that SurfaceForLegend divides the area by.
 */
using Lanlavik.ComponentModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Map.Znt.Filter;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Map.Znt;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class InputExclusionZntZoneModule : PVModule<ExclusionZntZone, ExclusionZntZoneView>
    {
        internal static readonly ObjectDescription<InputExclusionZntZoneModule> MapDescription = new ObjectDescription<InputExclusionZntZoneModule>(ObjectScope.ApplicationParameter);

        /// <summary>
        /// This assumes BusinessFilterModule is an ExclusionZntZoneBusinessFilterModule; the filter
        /// is that module's current entity, read and replaced in place.
        /// </summary>
        public ExclusionZntZoneFilter Filter
        {
            get
            {
                return (this.BusinessFilterModule as ExclusionZntZoneBusinessFilterModule).CurrentEntity;
            }
            set
            {
                (this.BusinessFilterModule as ExclusionZntZoneBusinessFilterModule).CurrentEntity = value;
            }
        }

        public override FilterBase GetBusinessFilter() => Filter;

        /// <summary>
        /// Set after the first successful LoadFilter call, so later LoadData calls keep the current
        /// filter instead of reloading it.
        /// </summary>
        private bool _isFilterLoaded;

        public InputExclusionZntZoneModule() : base(UIModuleBaseOptions.ValidationScopeStable)
        {
            // The handler is attached here so that every load run by the Manager, including the
            // one started in LoadData, fetches zones through the service.
            this.Manager.LoadExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_LoadExecuted);
        }

        /// <summary>
        /// Chargement des données
        /// </summary>
        public void LoadData()
        {
            if (!_isFilterLoaded)
            {
                this.BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }
            // This must come after the filter load, because the handler passes Filter to the
            // service. The caches come last because they read CurrentItems.
            this.Manager.LoadExecutedDefault(this);
            LoadCaches();
        }

        private void LoadCaches() 
        {
            LoadFarmCache();            
        }

        private void LoadFarmCache()
        {
            //UIItemModule liste non utilisé, d'où l'utilisation du Manager pour appeler le chargement
            LoadingListManager<ExclusionZntZone> loadingManager = new LoadingListManager<ExclusionZntZone>();
            // The HashSet drops duplicate farm ids, so three zones on two farms request two farms.
            // With no items, the set is empty.
            loadingManager.GetEntities(new LookupFarmFilter
            {
                LoadingLevel = Lanlavik.PV.Common.LoadingLevel.SmallComprehensive,
                IdsToLoad = new HashSet<Guid>(CurrentItems.Select(item => item.FarmId))                
            });
            BusinessResult lookupResult;
            loadingManager.LoadEntities(this, out lookupResult);
            this.CheckBusinessResult(lookupResult);
        }

        private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
        {
            IInputExclusionZntZoneService zntFilter = ServiceProviderHelper<IInputExclusionZntZoneService>.Instance;
            BusinessResult<List<ExclusionZntZone>> result = zntFilter.Load(this.Filter);
            // On a failed result, the current entities are left unchanged.
            if (this.CheckBusinessResult(result))
            {
                CurrentEntities.LoadFrom(result.Value);
            }
        }      

        #region FarmCardTitleZone

        private LookupUnit _surfaceLookupUnit;

        /// <summary>
        /// this is the paremetered unit for surface inputs
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Computed lazily and then kept. While UnitSettings is null, or the lookup returns
                // null, it is retried on each access. First throws if no entry has the surface
                // plot kind id, which is parsed from its string value with the invariant culture.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    int plotKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Surface), CultureInfo.InvariantCulture);
                    Guid surfaceUnitId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == plotKindId).UnitId;                    
                    _surfaceLookupUnit = this.InstanceFor(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitId);
                }
                return _surfaceLookupUnit;
            }
        }        

        #endregion FarmCardTitleZone
        #region TitleModificationId

        /// <summary>
        /// First throws when nothing is selected, so this needs at least one selected item.
        /// </summary>
        public override string TitleModificationId { get { return CurrentItems.SelectedItems.First().LabelObjectKind; } }
        #endregion TitleModificationId

        public override bool CanDeleteMapObject { get { return false; } }
    }
}
