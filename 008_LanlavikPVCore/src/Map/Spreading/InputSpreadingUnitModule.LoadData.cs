namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Location;
    using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.Progiciel.Data.PostalAddress;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Rights;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Entry point for core "Input Spreading Unit"
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<SpreadingUnit, SpreadingUnitView>
    {
        #region Properties

        /// <summary>
        /// Gets the total surface of the current spreading units
        /// </summary>
        [DependOn("CurrentItems[AnyItems].Surface")]
        public decimal TotalSurface
        {
            get
            {
                decimal total = 0;
                if (this.CurrentItems != null)
                {
                    // Surface.Value throws if any unit has a null Surface, so every current item
                    // must carry a surface.
                    total = this.CurrentItems.Sum(item => item.Surface.Value);
                }

                // The sum is passed through the display format so the total carries the same
                // rounding the screen shows.
                return this.SurfaceWithFormat(total);
            }
        }

        /// <summary>
        /// Gets the total plan surface of the current spreading units
        /// </summary>
        [DependOn("CurrentItems[AnyItems].PlanSurface")]
        public decimal TotalPlanSurface
        {
            get
            {
                decimal total = 0;
                if (this.CurrentItems != null)
                {
                    total = this.CurrentItems.Sum(item => item.PlanSurface.Value);
                }

                return this.SurfaceWithFormat(total);
            }
        }

        /// <summary>
        /// Gets or sets the total spreading surface for manure
        /// </summary>
        public decimal? TotalSPEManure
        {
            get { return this.GetValue<decimal?>(TotalSPEManureProperty); }
            set { this.SetValue<decimal?>(TotalSPEManureProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total excluded spreading surface for manure
        /// </summary>
        public decimal? TotalExcludedSPEManure
        {
            get { return this.GetValue<decimal?>(TotalExcludedSPEManureProperty); }
            set { this.SetValue<decimal?>(TotalExcludedSPEManureProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total spreading surface for liquid manure
        /// </summary>
        public decimal? TotalSPELiquidManure
        {
            get { return this.GetValue<decimal?>(TotalSPELiquidManureProperty); }
            set { this.SetValue<decimal?>(TotalSPELiquidManureProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total excluded spreading surface for liquid manure
        /// </summary>
        public decimal? TotalExcludedSPELiquidManure
        {
            get { return this.GetValue<decimal?>(TotalExcludedSPELiquidManureProperty); }
            set { this.SetValue<decimal?>(TotalExcludedSPELiquidManureProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total spreading surface for other inputs
        /// </summary>
        public decimal? TotalSPEOther
        {
            get { return this.GetValue<decimal?>(TotalSPEOtherProperty); }
            set { this.SetValue<decimal?>(TotalSPEOtherProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total excluded spreading surface for other inputs
        /// </summary>
        public decimal? TotalExcludedSPEOther
        {
            get { return this.GetValue<decimal?>(TotalExcludedSPEOtherProperty); }
            set { this.SetValue<decimal?>(TotalExcludedSPEOtherProperty, value); }
        }

        /// <summary>
        /// Gets or sets the total SNE
        /// </summary>
        public decimal TotalSNE
        {
            get { return this.GetValue<decimal>(TotalSNEProperty); }
            set { this.SetValue<decimal>(TotalSNEProperty, value); }
        }

        #endregion

        #region Methods

        #region Lookup

        /// <summary>
        /// Method implementing the Location lookup popup opening.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">LookupEventArgs instance containing the event data.</param>
        private void InputSpreadingUnitModule_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            DataKinds dataKinds = DataKinds.WithValueSet;
            bool isFilteredByCountry = false;

            string defaultCountryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
            string defaultStateCode = string.Empty;
            string defaultDepartmentCode = string.Empty;
            HashSet<Guid> cityIds = new HashSet<Guid>();

            // Users allowed to create, or to add from the referential, under function "31" also
            // see cities without a value set.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                dataKinds |= DataKinds.WithoutValueSet;
                isFilteredByCountry = true;
            }

            // The filter is prefilled from the current item only on a plain opening, when no
            // filter parameters were given.
            if (e.FilterParams == null && CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                string cityId = string.Empty;

                // get city
                if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.CityId))
                {
                    cityId = CurrentItems.CurrentItem.CityId;
                }
                else
                {
                    // With no city on the unit, the farm's city is used instead; GetEntity must
                    // return a farm for a non-empty FarmId, since farm.CityId is read without a
                    // null check.
                    if (!CurrentItems.CurrentItem.FarmId.IsNullOrEmpty())
                    {
                        var farmData = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
                        var farm = farmData.GetEntity(CurrentItems.CurrentItem.FarmId);
                        cityId = farm.CityId.ToString();
                    }
                }

                // get region from city
                BusinessResult result = new BusinessResult();
                City city = null;
                // new Guid throws on a string that is not a Guid, so CityId must hold a Guid text
                // when it is not empty; an all-zero Guid is treated as no city.
                if (!string.IsNullOrEmpty(cityId) && !new Guid(cityId).IsNullOrEmpty())
                {
                    city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(
                        new LocationFilter() { CityId = cityId }, out result);
                }

                // set values into location filter
                if (city != null)
                {
                    e.Params.RegionLevel2 = city.RegionLevel2Name;
                    e.Params.RegionLevel2Code = city.RegionLevel2Code;

                    cityIds.Add(new Guid(city.Id));
                }

                // The result starts empty, so this reports nothing when no city lookup was made.
                CheckBusinessResult(result);
            }

            LocationFilter filter = e.Params;
            filter.CustomFilter = new LocationPVFilter
            {
                DataKinds = dataKinds,
                CanCreateUserDataFromReferential = isFilteredByCountry,
                IsFilteredByCountry = false,
                SelectedKeys = cityIds,
            };

            LocationHelper.LookupCityInitialize(this, defaultCountryCode, defaultStateCode, defaultDepartmentCode, e.Params);
        }

        /// <summary>
        /// Method implementing the thridparty lookup popup opening.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">LookupEventArgs instance containing the event data.</param>
        private void InputSpreadingUnitModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.ThirdKinds = ThirdKinds.Lessor;
            e.Params.LoadingLevel = LoadingLevel.NameOnly;
            e.Params.IsCompanyIncluded = false;

            // Lessor kind and loading level are set before this check so they apply even when no
            // unit is selected.
            if (this.CurrentItems.CurrentItem == null)
            {
                return;
            }

            // With a farm, the lessors are limited to that farm's group and company; without one,
            // the default filter values are used only when function "127" exists and is not
            // read-only.
            if (!CurrentItems.CurrentItem.FarmId.Equals(Guid.Empty))
            {
                e.Params.FarmGroupId = this.GetFarmGroupId(this.CurrentItems.CurrentItem.FarmId);
                e.Params.CompanyId = this.GetCurrentCompanyId();
            }
            else
            {
                IFunction function = FunctionManager.Instance.GetFunction("127");
                if (function != null && function.RightType != RightType.ReadOnly)
                {
                    e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                    e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter);
                }
            }
        }

        /// <summary>
        /// Manage the farm lookup initializing
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Initializing lookup event args</param>
        private void InputSpreadingUnitModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e) 
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.NameAndReferences;
                // With filter parameters the search text comes from the criteria and references
                // are loaded too; otherwise names only.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.NameOnly;
            }

            if (this.SpreadingUnitFilter != null && this.SpreadingUnitFilter.DefaultFilterSettings != null)
            {
                // Only farms from the default settings whose advice is open are offered; FarmIds
                // must not be null when DefaultFilterSettings is set.
                e.Params.IdsToLoad = new HashSet<Guid>(this.SpreadingUnitFilter.DefaultFilterSettings.FarmIds.Where(id => IsAdviceOpen(id)));
            }
        }

        #endregion

        /// <summary>
        /// Load data from data provider
        /// </summary>
        public bool LoadData()
        {
            this.BeforeLoadData();

            var businessResult = new BusinessResult();

            // Get units
            var unitDataProvider = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            var unitFilter = new LookupUnitFilter() { UnitUsageKinds = UnitUsageKinds.None, UnitVisibility = UnitVisibilityKind.Visible, UnitKinds = UnitKinds.None, LoadingLevel = LoadingLevel.NameOnly };
            // The unit list is fetched for its side effect on the provider; the returned entities
            // are not kept here, only the business result.
            unitDataProvider.GetEntities(unitFilter, out BusinessResult resultUnit);
            businessResult.Merge(resultUnit);

            // to open the modal screen with threshold (warning message of too many entities)
            bool tooManyItems;
            SpreadingUnitCollection list = this.LoadSpreadingUnitsByBlock(businessResult, out tooManyItems);

            // Lookups and entities are loaded only when the count, threshold and block loads
            // raised no violation and the limit was not exceeded; otherwise the screen keeps its
            // previous entities, but the cause load and refresh below still run.
            if (!(businessResult.HasViolations() || tooManyItems))
            {
                businessResult.Merge(this.LoadLookups(list));
                if (!businessResult.HasViolations())
                {
                    // The entities are loaded before the totals and advice area are set up, since
                    // those read from the loaded units.
                    this.CurrentEntities.LoadFrom(list);
                    this.InitializeSurfaceTotals();

                    // Advice Area
                    UpdateAdvice();
                }
            }

            // Violations from every step are reported once here, after the merges, so a failure in
            // one load does not hide the messages from the others.
            CheckBusinessResult(businessResult);

            LoadSpeCause(CurrentItems);

            // initialize CurrentItems property
            CurrentItems.Refresh();

            return !tooManyItems;
        }

        /// <summary>
        /// Load the spreading entities 
        /// </summary>
        /// <param name="businessResult">The business result</param>
        /// <param name="hasTooManyItems">Return true if there are too many entities</param>
        /// <returns></returns>
        private SpreadingUnitCollection LoadSpreadingUnitsByBlock(BusinessResult businessResult, out bool hasTooManyItems)
        {
            // The filter is cloned because RespectThreshold and LastLoadedId are changed for
            // paging, and those changes must not leak into the screen's own filter.
            var cloneFilter = ((SpreadingUnitFilter)this.SpreadingUnitFilter.Clone());
            cloneFilter.RespectThreshold = false;

            // Get total count
            var resultCount = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Count(cloneFilter);
            businessResult.Merge(resultCount);

            // Get threshold
            var resultThreshold = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.GetInputThreshold();
            businessResult.Merge(resultThreshold);

            // A count strictly greater than the threshold aborts the load; equal to the threshold
            // still loads. An empty list is then returned and LoadData returns false so the caller
            // can show the too-many-entities warning.
            hasTooManyItems = resultCount.Value > resultThreshold.Value;

            var spreadingUnits = new SpreadingUnitCollection();

            if (hasTooManyItems)
            {
                return spreadingUnits;
            }

            // RespectThreshold is switched back on so each Load call returns one bounded block
            // instead of the whole set, and LastLoadedId starts empty so the first block begins at
            // the start.
            cloneFilter.RespectThreshold = true;
            cloneFilter.LastLoadedId = Guid.Empty;

            spreadingUnits.Capacity = resultCount.Value;

            string loadingMessage = ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.LoadingMessage");

            using (Wait wait = new Wait(resultCount.Value, loadingMessage, true))
            {
                // The Count call ran with RespectThreshold off, so resultCount is the full total
                // and serves both as the progress range and as the list capacity; the loop itself
                // stops only when a block comes back empty, not when the count is reached.
                while (true)
                {
                    var result = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Load(cloneFilter);
                    businessResult.Merge(result);

                    if (result.Value.Count == 0)
                    {
                        break;
                    }

                    spreadingUnits.AddRange(result.Value);

                    // Keyset paging: the next block starts after the Id of the last unit received,
                    // so the service must return units ordered by Id; otherwise blocks can repeat
                    // or skip units and the loop may never reach an empty block.
                    cloneFilter.LastLoadedId = spreadingUnits[spreadingUnits.Count - 1].Id;

                    // The position is capped at the count taken before loading, because units
                    // added between the count and the load can push the loaded total above it; for
                    // example, a count of 100 with 103 loaded still shows 100.
                    wait.Position = Lanlavik.Math.Min(spreadingUnits.Count, resultCount.Value);
                }
            }

            return spreadingUnits;
        }

        /// <summary>
        /// Load all lookups
        /// </summary>
        /// <param name="spreadingUnits">The spreading units</param>
        /// <returns>the business result</returns>
        private BusinessResult LoadLookups(SpreadingUnitCollection spreadingUnits)
        {
            // The set removes duplicate lessors, and no lessor request is made when no unit has a
            // lessor.
            HashSet<Guid> thirdIds = new HashSet<Guid>(spreadingUnits.Where(item => item.LandLenderId.HasValue)
                                      .Select(item => item.LandLenderId.Value));

            var result = new BusinessResult();

            if (thirdIds.Any())
            {
                var thirdDataProvider = this.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description);
                var thirdFilter = new LookupExternalThirdFilter();
                thirdFilter.DataKinds = DataKinds.WithValueSet;
                thirdFilter.IdsToLoad = thirdIds;
                thirdFilter.LoadingLevel = LoadingLevel.NameOnly;
                thirdDataProvider.GetEntities(thirdFilter, out BusinessResult res);
                result.Merge(res);
            }

            // for now (until we know what we will do for referentials) we load all cultural practices
            var culturalPracticeDataProvider = this.InstanceFor<LookupCulturalPracticeDataProvider>(LookupCulturalPracticeDataProvider.Description);
            // The cultural practices are always loaded in full, whatever the units hold.
            var culturalPracticeFilter = new LookupCulturalPracticeFilter();
            culturalPracticeFilter.LoadingLevel = LoadingLevel.NameAndReferences;
            culturalPracticeDataProvider.GetEntities(culturalPracticeFilter, out BusinessResult resCulturalPractice);
            result.Merge(resCulturalPractice);

            return result;
        }

        /// <summary>
        /// Get parent farm group id
        /// </summary>
        /// <param name="farmId">Parent farm id</param>
        /// <returns>Parent farm group id</returns>
        private Guid GetFarmGroupId(Guid farmId)
        {
            Guid farmGroupId = Guid.Empty;
            LookupFarm lookupFarm = this.GetLookupFarm(farmId);

            if (lookupFarm != null)
            {
                farmGroupId = lookupFarm.FarmGroupId;
            }

            return farmGroupId;
        }

        /// <summary>
        /// Get LookupFarm entity from farm id
        /// </summary>
        /// <param name="farmId">Farm id</param>
        /// <returns>LookupFarm entity</returns>
        private LookupFarm GetLookupFarm(Guid farmId)
        {
            var lookupFarmDataProvider = this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);

            return lookupFarmDataProvider.GetEntity(farmId);
        }

        /// <summary>
        /// Get CompanyId from parent farm of current entities
        /// </summary>
        /// <returns>Company id</returns>
        private Guid GetCurrentCompanyId()
        {
            Guid companyId = Guid.Empty;

            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                // GetLookupFarm is dereferenced directly, so it must return a farm for the current
                // item's FarmId.
                companyId = GetLookupFarm(this.CurrentItems.CurrentItem.FarmId).CompanyId;
            }

            return companyId;
        }

        /// <summary>
        /// Remove the value of the trailing zero of the surface
        /// </summary>
        /// <param name="surface">The surface</param>
        /// <returns>The surface with the format symbole</returns>
        private decimal SurfaceWithFormat(decimal surface)
        {
            // Formatting and parsing back with the same CurrentCulture rounds the value to
            // SurfaceFormat's decimals; for example, with "0.00", 12.3456 gives 12.35. Using one
            // culture for both steps keeps the decimal separator consistent.
            string surfaceFormat = string.Format(CultureInfo.CurrentCulture, "{0:" + this.SurfaceFormat + "}", surface);
            return System.Convert.ToDecimal(surfaceFormat, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Get the last added spreading units
        /// </summary>
        /// <returns>The spreading units mapObjects</returns>
        private List<SpreadingUnitMapObject> GetAdded()
        {
            if (this.AddedEntities.Count == 0)
            {
                return new List<SpreadingUnitMapObject>();
            }

            // create dictionary from mapObject for performance purpose
            var mapObjects = this.GetAddedMapObjects().ToDictionary(item => item.Id);

            // create spreadingUnit map object from each added spreading units
            List<SpreadingUnitMapObject> spreadingUnitMapObjects = this.AddedEntities.Select(item => new SpreadingUnitMapObject
            {
                SpreadingUnit = item,
                MapObject = mapObjects[item.MapObjectId],
            }).ToList();

            foreach (var spreadingUnitMapObject in spreadingUnitMapObjects)
            {
                // The map object takes the unit's business kind before saving so both stay in
                // line.
                spreadingUnitMapObject.MapObject.ObjectBusinessKindId = spreadingUnitMapObject.SpreadingUnit.ObjectBusinessKindId;
                ManageNumericDataCharacteristics(spreadingUnitMapObject.SpreadingUnit);
            }

            return spreadingUnitMapObjects; 
        }

        /// <summary>
        /// Get the last modified spreading units
        /// </summary>
        /// <returns>The spreading untis</returns>
        private List<SpreadingUnitMapObject> GetModified()
        {
            if (this.ModifiedEntities.Count == 0)
            {
                return new List<SpreadingUnitMapObject>();
            }

            var mapObjects = this.GetModifiedMapObjects().ToDictionary(item => item.Id);
            var listToUpdate = new List<SpreadingUnitMapObject>(this.ModifiedEntities.Count);

            foreach (var modifiedSpreadingUnit in this.ModifiedEntities)
            {
                ManageNumericDataCharacteristics(modifiedSpreadingUnit);

                var spreadingUnit = new SpreadingUnitMapObject();

                spreadingUnit.SpreadingUnit = modifiedSpreadingUnit;
                // Unlike GetAdded, a modified unit with no matching map object is kept, with a
                // null MapObject.
                mapObjects.TryGetValue(modifiedSpreadingUnit.MapObjectId, out PVMapObject geometry);
                spreadingUnit.MapObject = geometry;

                listToUpdate.Add(spreadingUnit);
            }

            return listToUpdate;
        }

        /// <summary>
        /// Manage the data characteristics of type numeric with its value set (numeric list of values)
        /// </summary>
        /// <param name="spreadingUnit">The spreading unit</param>
        private static void ManageNumericDataCharacteristics(SpreadingUnit spreadingUnit)
        {
            if (spreadingUnit == null || spreadingUnit.DataCharacteristics == null)
            {
                return;
            }

            // only numeric  data characteristic with list of values
            var spreadingUnitNumericDataCharacteristics = spreadingUnit.DataCharacteristics.Where(item =>
                item.Kind == CharacteristicKind.Numeric && item.Value != null);

            // A value may be a number loaded from the database or text typed by the user, so each
            // is normalised to decimal.
            foreach (var dataCharacteristic in spreadingUnitNumericDataCharacteristics)
            {
                // base can be an int or a string
                // int : case where it is retrieved from the database
                // string : case where it is entered by the user with a keyboard or a new list item entered via the LOV screen
                string valueToConvert = dataCharacteristic.Value.ToString();
                if (!valueToConvert.IsNullOrEmpty())
                {
                    // The text is parsed in CurrentCulture, the culture it was typed or formatted
                    // in; text that is not a number throws a FormatException.
                    dataCharacteristic.Value = decimal.Parse(valueToConvert, CultureInfo.CurrentCulture);
                }
            }
        }

        #endregion
    }
}
