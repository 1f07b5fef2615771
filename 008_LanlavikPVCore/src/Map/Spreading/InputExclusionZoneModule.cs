namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls;

    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Common.Parcels;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Map.Config;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.PV.Core.UIManager;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data;

    /// <summary>
    /// Module of exclusion zones
    /// </summary>
    public class InputExclusionZoneModule
        : PVModule<ExclusionZone, ExclusionZoneView>
    {
        #region ModuleDescription

        /// <summary>
        /// Exclusion zone module description
        /// </summary>
        internal static readonly ObjectDescription<InputExclusionZoneModule> Description =
            new ObjectDescription<InputExclusionZoneModule>(ObjectScope.Instance);

        #endregion

        #region Fields

        /// <summary>
        /// Lookup unit of surface
        /// </summary>
        private LookupUnit _surfaceLookupUnit;

        #endregion

        #region Business Filter

        /// <summary>
        /// Gets or sets the Exclusion zone business filter.
        /// </summary>
        /// <value>
        /// The Exclusion zone business filter.
        /// </value>.
        public ExclusionZoneFilter Filter
        {
            get
            {
                // The cast assumes the business filter module is always an
                // ExclusionZoneBusinessFilterModule; any other module type throws
                // InvalidCastException here and in the setter.
                return ((Filter.ExclusionZoneBusinessFilterModule)BusinessFilterModule).CurrentEntity;
            }

            set
            {
                ((Filter.ExclusionZoneBusinessFilterModule)BusinessFilterModule).CurrentEntity = value;
            }
        }

        /// <summary>
        /// Gets the business filter.
        /// </summary>
        /// <returns>The business filter.</returns>
        public override Common.BusinessFilter.FilterBase GetBusinessFilter()
        {
            // Hands back the same instance held by the filter module, so changes made through the
            // base filter show up in Filter too.
            return Filter;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InputExclusionZoneModule"/> class.
        /// </summary>
        public InputExclusionZoneModule() :
            base(UIModuleBaseOptions.ValidationScopeStable)
        {
            // Load and save go through these manager events, so this module does its own service
            // calls instead of the default handling.
            Manager.LoadExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_LoadExecuted);
            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(this.Manager_SaveExecuted);
        }

        #endregion

        #region Load methods

        /// <summary>
        /// Loads Exclusion zone data.
        /// </summary>
        public void LoadData()
        {
            // The caches are loaded after the default load because their farm ids come from
            // CurrentItems, which the load has just filled.
            Manager.LoadExecutedDefault(this);

            //Load caches
            LoadCaches();
        }

        /// <summary>
        /// Loads the caches.
        /// </summary>
        private void LoadCaches()
        {
            // Creates a LoadingListManager
            LoadingListManager<ExclusionZone> loadingList = new LoadingListManager<ExclusionZone>();
            // Add all farm needed
            loadingList.GetEntities(
                new LookupFarmFilter
                {
                    LoadingLevel = Common.LoadingLevel.ExtraLight,
                    IdsToLoad = new HashSet<Guid>(
                        CurrentItems.Select(item => item.FarmId)),
                });

            // Load list
            BusinessResult result;
            // Farms are requested only by the ids in the current items; duplicates collapse in the
            // HashSet, and an empty list asks for no farms.
            loadingList.LoadEntities(this, out result);
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Handles the LoadExecuted event of the Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.ExecutedEventArgs"/> instance containing the event data.</param>
        private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
        {
            // Loads model from business data provider
            BusinessResult<List<ExclusionZone>> result = ServiceProviderHelper<IInputExclusionZoneService>.Instance.Load(Filter);

            // On a failed result the current entities are left as they were rather than cleared.
            if (CheckBusinessResult(result))
            {
                CurrentEntities.LoadFrom(result.Value);
            }
        }

        #endregion

        #region Save methods

        /// <summary>
        /// Handles the SaveExecuted event of the Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.ExecutedEventArgs"/> instance containing the event data.</param>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Added, modified and deleted zones go to the service in one call; deleted zones are
            // sent by id only.
            BusinessResult result = ServiceProviderHelper<IInputExclusionZoneService>.Instance.Update(
                    GetAdded(),
                    GetModified(),
                    DeletedEntities.Select(item => item.Id).ToList());

            CheckBusinessResult(result);

            // Saved successfully
            e.Success = result.IsSuccess;
            // The map and legend are redrawn only after a successful save, and only for map
            // objects of added or modified zones.
            if (result.IsSuccess)
            {
                // Refresh the map
                var modifiedIds = AddedEntities.Select(item => item.MapObjectId).Concat(ModifiedEntities.Select(item => item.MapObjectId)).ToList();
                // Deleted zones are not in this id list.
                RefreshMapAspects(modifiedIds);
                RefreshLegend();
            }
        }

        /// <summary>
        /// Gets the added.
        /// </summary>
        /// <returns>The added exclusion zones with map objects.</returns>
        private List<ExclusionZoneMapObject> GetAdded()
        {
            // With no added zones the map objects and the business kind lookup are skipped, so a
            // sheet without a matching kind causes no failure.
            if (AddedEntities.Count == 0)
            {
                return new List<ExclusionZoneMapObject>();
            }

            // Added map Objects dictionary
            Dictionary<Guid, PVMapObject> mapObjects = this.GetAddedMapObjects().ToDictionary(item => item.Id);

            foreach (PVMapObject mapObject in mapObjects.Values)
            {
                // Each new map object is placed on the sheet currently shown before it is saved.
                mapObject.SheetId = this.MapCategorySheetView.SheetId;
            }

            // Find returns null when the sheet has no kind matching the kind being added, and the
            // loop below then throws a NullReferenceException.
            ObjectBusinessKind objectBusinessKind = ((List<ObjectBusinessKind>)this.MapCategorySheetView.LookupSheet.SheetBusinessKind.ObjectBusinessKinds)
                                                    .Find(item => item.ObjectKind == this.CurrentObjectBusinessKindToAdd.ObjectKind);

            // Every added zone must have its map object among the added map objects; a missing id
            // throws KeyNotFoundException.
            List<ExclusionZoneMapObject> added = this.AddedEntities.Select(item => new ExclusionZoneMapObject
            {
                Zone = item,
                MapObject = mapObjects[item.MapObjectId],
            }).ToList();

            foreach (ExclusionZoneMapObject item in added)
            {
                // All added objects get the same business kind, the one chosen for adding.
                item.MapObject.ObjectBusinessKindId = objectBusinessKind.Id;
            }

            return added;
        }

        /// <summary>
        /// Gets the modified.
        /// </summary>
        /// <returns>The modified exclusion zones with map objects.</returns>
        private List<ExclusionZoneMapObject> GetModified()
        {
            // With no modified zones no map objects are gathered.
            if (this.ModifiedEntities.Count == 0)
            {
                return new List<ExclusionZoneMapObject>();
            }

            Dictionary<Guid, PVMapObject> mapObjects = this.GetModifiedMapObjects().ToDictionary(item => item.Id);

            foreach (PVMapObject mapObject in mapObjects.Values)
            {
                mapObject.SheetId = this.MapCategorySheetView.SheetId;
            }

            List<ExclusionZoneMapObject> modified = new List<ExclusionZoneMapObject>(this.ModifiedEntities.Count);
            foreach (ExclusionZone zone in ModifiedEntities)
            {
                ExclusionZoneMapObject item = new ExclusionZoneMapObject();
                item.Zone = zone;

                PVMapObject mapObject;
                // Unlike the added case, a zone whose map object was not changed keeps a null
                // MapObject, so only its zone data goes to the service.
                mapObjects.TryGetValue(zone.MapObjectId, out mapObject);
                item.MapObject = mapObject;

                modified.Add(item);
            }

            return modified;
        }

        #endregion

        #region Titles

        /// <summary>
        /// Gets the modification id of the title of module.
        /// </summary>
        public override string TitleModificationId
        {
            get
            {
                return "Core.Map.Spreading.ExclusionZone.Title";
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unit of surface.
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Resolved once and then reused; while UnitSettings is null this returns null and
                // tries again on the next read.
                if (_surfaceLookupUnit == null && this.UnitSettings != null)
                {
                    int plotKindId = Convert.ToInt32(
                        EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.MainSurface),
                        CultureInfo.InvariantCulture);

                    // First throws when no surface unit is set for the main surface plot kind.
                    Guid unitId = this.UnitSettings.PlotKindSurfaceUnitCollection.First(
                                item => item.PlotKindId == plotKindId).UnitId;

                    // Loads lookups
                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(
                        LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }

                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can delete map object.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can delete map object; otherwise, <c>false</c>.
        /// </value>
        public override bool CanDeleteMapObject
        {
            get
            {
                // Map objects cannot be deleted directly from this module.
                return false;
            }
        }

        #endregion
    }
}
