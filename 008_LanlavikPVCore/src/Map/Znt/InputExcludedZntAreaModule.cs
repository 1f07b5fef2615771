namespace Lanlavik.PV.Core.Map.Znt
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Core.Map.UIMapForm;
    using Lanlavik.PV.Core.Map.Znt.Filter;
    using Lanlavik.Windows.Data;
    using Lanlavik.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common.Map.Znt;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.ServiceModel;
    using System.Globalization;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.UIManager;
    using Lanlavik.PV.Core.Parcels.Plot;

    public partial class InputExcludedZntAreaModule : PVModule<ExcludedZntArea, ExcludedZntAreaView>
    {
        private bool _isFilterLoaded;
        /// <summary>
        /// Unité de surface
        /// </summary>
        private LookupUnit _surfaceLookupUnit;

        internal static readonly ObjectDescription<InputExcludedZntAreaModule> MapDescription = new ObjectDescription<InputExcludedZntAreaModule>(ObjectScope.Master);

        public ExcludedZntAreaFilter Filter
        {
            // The business filter module must be an ExcludedZntAreaBusinessFilterModule, or the
            // cast throws.
            get { return ((ExcludedZntAreaBusinessFilterModule)BusinessFilterModule).GetFilter(DefaultFilter); }
            set { ((ExcludedZntAreaBusinessFilterModule)BusinessFilterModule).SetFilter(value); }

        }

        public override Lanlavik.PV.Common.BusinessFilter.FilterBase GetBusinessFilter()
        {
            return this.Filter;
        }

        public InputExcludedZntAreaModule() : base(UIModuleBaseOptions.ValidationScopeStable) 
        {
            this.Manager.LoadExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_LoadExecuted);
        }

        public void LoadData()
        {
            // The business filter is loaded only once for the life of the module. Later loads
            // reuse it.
            if (!this._isFilterLoaded)
            {
                this.BusinessFilterModule.LoadFilter();
                this._isFilterLoaded = true;
            }

            // The zones must be loaded before the caches, because both caches are built from
            // CurrentItems.
            this.Manager.LoadExecutedDefault(this);

            //la liste des entités est chargée après
            //effectue les differents chargements de caches pour les différentes listes déroulantes
            LoadCaches();
        }

        #region Chargement des caches
        /// <summary>
        /// Efffectue les differents chargements de caches pour les différentes listes déroulantes
        /// </summary>
        private void LoadCaches()
        {
            //charge la cache des plots
            LoadPlotCache();
            //charge la cache des exploitations
            LoadFarmCache();
        }

        private void LoadPlotCache()
        {
            // The HashSet and Distinct keep each plot id once. With no zones, the request carries
            // an empty id set.
            LookupPlotFilter filter = new LookupPlotFilter()
            {
                LoadingLevel = LoadingLevel.Fiche,
                IdsToLoad = new System.Collections.Generic.HashSet<Guid>(this.CurrentItems.Select(item => item.PlotId).Distinct()),
            };
            //Chargement des plots
            this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter);
        }

        /// <summary>
        /// This must run after LoadPlotCache, since each farm id is read from the cached plot of
        /// the zone. It returns early with no zones, so no call is made to the business layer.
        /// </summary>
        private void LoadFarmCache()
        { 
            // s'il n'y a aucune entité, on ne va pas en BO
            if (this.CurrentItems.Count == 0)
                return;

            // chargement des exploitations
            LoadingListManager<ExcludedZntArea> loadMngtLst = new LoadingListManager<ExcludedZntArea>();
            LookupPlotDataProvider pdp = this.InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description);
            loadMngtLst.GetEntities(new LookupFarmFilter
            {
                LoadingLevel = LoadingLevel.Fiche,
                IdsToLoad = new System.Collections.Generic.HashSet<Guid>(CurrentItems.Select(item => pdp.GetEntity(item.PlotId).FarmId))
            });

            BusinessResult res;
            loadMngtLst.LoadEntities(this, out res);

            // Errors from the farm loading are reported through the usual business result check.
            this.CheckBusinessResult(res);
        }
        #endregion

        /// <summary>
        /// Occurs lorsque la méthode "Load" est exécutée
        /// </summary>
        /// <param name="sender">La source de l'évènement.</param>
        /// <param name="e">Les arguments de l'évènement.</param>
        private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
        {
            // Handles the manager's load. If the result check fails, CurrentEntities is left as it
            // was.
            BusinessResult<List<ExcludedZntArea>> result = ServiceProviderHelper<IInputExcludedZntAreaService>.Instance.Load(this.Filter);
            if (CheckBusinessResult(result))
                this.CurrentEntities.LoadFrom(result.Value);
        }

        /// <summary>
        /// Retourne l'unité de surface des zones
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // The unit is resolved once and then cached. It stays null, and is retried on the
                // next access, while UnitSettings is null.
                if (this._surfaceLookupUnit == null && UnitSettings != null)
                {
                    int plotKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Agricol), CultureInfo.InvariantCulture);
                    // First throws if the settings hold no entry for the agricultural plot kind.
                    Guid unitId = this.UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == plotKindId).UnitId;
                    this._surfaceLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }
                return this._surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Retourne le titre contenant le libellé du type d'objet pour la fenêtre de modification d'identification des zones avec la carte.
        /// </summary>
        public override string TitleModificationId
        {
            get
            {
                // First throws when no zone is selected, so this should be read only when there is
                // a selection.
                return CurrentItems.SelectedItems.First().LabelObjectKind;
            }
        }

        /// <summary>
        /// Indique si l'objet graphique associé à cette zone d'exclusion peut-être supprimé.
        /// Une zone d'exclusion étant liée à un objet du plan d'exploitation, elle ne pourra pas être supprimé depuis la fonctionnalité actuelle.
        /// </summary>
        public override bool CanDeleteMapObject
        {
            // An excluded zone is tied to an object of the farm plan, so its map object can never
            // be deleted from here.
            get { return false; }
        }
    }
}
