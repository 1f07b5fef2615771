/*
 * Loads the excluded spreading areas of a map into an editable UI list and supplies their title,
 * surface unit and deletion rule. LoadData loads the business filter once, asks the manager to run
 * its default load, then fills the spreading-unit cache. The LoadExecuted handler, subscribed in
 * the constructor, builds a filter from the default filter, calls the area service and turns each
 * returned area into a UI row with its ordered exclusion causes.
 */
using System;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading
{
    public class InputExcludedSPAreaModule : UIEntityForm.PVModule<ExcludedSPAreaUi, ExcludedSPAreaUiView>
    {
        private bool _isFilterLoaded;
        
        #region Filtre
        /// <summary>
        /// Both accessors use an `as` cast, so if BusinessFilterModule is not an
        /// ExcludedSPAreaBusinessFilterModule they throw a NullReferenceException.
        /// </summary>
        public PV.Common.Map.Spreading.ExcludedSPAreaFilter Filter
        {
            get { return (BusinessFilterModule as Filter.ExcludedSPAreaBusinessFilterModule).CurrentEntity; }
            set { (BusinessFilterModule as Filter.ExcludedSPAreaBusinessFilterModule).CurrentEntity = value; }
        }

        public override PV.Common.BusinessFilter.FilterBase GetBusinessFilter()
        {
            return Filter;
        }
        #endregion

        #region Class
        internal new static readonly ObjectDescription<InputExcludedSPAreaModule> MapDescription = new ObjectDescription<InputExcludedSPAreaModule>(ObjectScope.Map);

        public InputExcludedSPAreaModule()
            : base(Windows.Data.UIModuleBaseOptions.ValidationScopeStable)
        {
            // Subscribing here means the handler runs on every load the manager performs, not just
            // the first.
            this.Manager.LoadExecuted += new EventHandler<Windows.Data.ExecutedEventArgs>(Manager_LoadExecuted);
        }
        #endregion

        private void Manager_LoadExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            PV.Common.Map.Spreading.ExcludedSPAreaFilter excludedSPAreaFilter = (BusinessFilterModule as Filter.ExcludedSPAreaBusinessFilterModule).MakeFilter(this.DefaultFilter);
            // The flag is turned off only on this freshly made filter, so DefaultFilter keeps its
            // own setting.
            excludedSPAreaFilter.RespectThreshold = false;

            var bBook = ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Load(excludedSPAreaFilter);
            // The rows are replaced only when the result passes CheckBusinessResult; otherwise the
            // current entities stay as they were.
            if (CheckBusinessResult(bBook))
            {
                CurrentEntities.LoadFrom(bBook.Value.Select(item => MakeExcludedSPAreaUi(item)).ToList());
            }
        }

        private ExcludedSPAreaUi MakeExcludedSPAreaUi(PV.Common.Map.Spreading.ExcludedSPArea src)
        {
            var obkProvider = InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description);
            var result = new ExcludedSPAreaUi();
            result.Id = src.Id;
            result.MapObjectId = src.MapObjectId;
            result.SPEKindId = src.SPEKindId;
            result.FarmId = src.FarmId;
            result.SpreadingUnitId = src.SpreadingUnitId;
            result.ObjectBusinessKindId = src.ObjectBusinessKindId;
            result.Causes = new System.Collections.Generic.List<Spreading.SpeCalculated.SpeCalculatedCause>();
            // Causes are sorted by ObjectKindId through a comparer built on the same business-kind
            // provider. The BadAbility cause is added after sorting, so when present it is always
            // last.
            result.Causes.AddRange(src.ExclusionCauses.Select(item => SpeCalculated.SpeCalculatedHelper.MakeCause(item, obkProvider.Content)).OrderBy(item => item.ObjectKindId, new ObjectKindIdComparer(obkProvider)));
            if (src.BadAbility.HasValue)
            {
                result.Causes.Add(SpeCalculated.SpeCalculatedHelper.MakeCause(src.BadAbility.Value));
            }
            return result;
        }

        #region Interactions composants
        public void LoadData()
        {
            // The filter is loaded on the first call only; later calls reuse it and only reload
            // the data and caches.
            if (!_isFilterLoaded)
            {
                this.BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }
            Manager.LoadExecutedDefault(this);
            // This runs after the load so that the cache query sees the rows just loaded.
            LoadCaches();
        }
        #endregion

        private void LoadCaches()
        {
            LoadSpreadingUnitCache();
        }

        private void LoadSpreadingUnitCache()
        {
            var manager = new UIManager.LoadingListManager<PV.Common.Map.Spreading.ExcludedSPArea>();
            manager.GetEntities(new Common.Map.Spreading.LookupSpreadingUnitFilter
            {
                LoadingLevel = LoadingLevel.Minimal,
                IdsToLoad = new System.Collections.Generic.HashSet<Guid>(CurrentItems.Select(item => item.SpreadingUnitId))
            });
            BusinessResult unused;
            manager.LoadEntities(this, out unused);
            CheckBusinessResult(unused);
        }
        #region Informations sur les zones

        public override string TitleModificationId
        {
            get
            {
                // The title is empty unless exactly one row is selected; zero, several or a null
                // selection all give an empty string.
                if (this.CurrentItems.SelectedItems == null || this.CurrentItems.SelectedItems.Count != 1)
                {
                    return string.Empty;
                }
                return this.CurrentItems.SelectedItems.First().LabelObjectKind;
            }
        }

        private Common.List.Unit.LookupUnit _surfaceLookupUnit;
        public override Common.List.Unit.LookupUnit SurfaceLookupUnit
        {
            get
            {
                // The unit is resolved once and cached, but the lookup is retried on later reads
                // while UnitSettings is null. First throws if no entry matches the Utilisation
                // plot kind.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    var surfacePlotKind = Convert.ToInt32(PV.Common.EnumHelperPV.StringValueOf(PV.Common.Parcels.PlotKindSurfaceUnitType.Utilisation), System.Globalization.CultureInfo.InvariantCulture);
                    var unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == surfacePlotKind).UnitId;
                    _surfaceLookupUnit = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }
                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Deleting the map object is always refused from this module.
        /// </summary>
        public override bool CanDeleteMapObject { get { return false; } }

        #endregion

    }
}
