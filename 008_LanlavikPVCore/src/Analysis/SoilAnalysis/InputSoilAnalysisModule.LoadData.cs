/*
 * Loads soil analyses into the module section by section and saves the user's additions,
 * modifications and deletions back through the soil analysis service. LoadData does a one-time
 * filter load and then, for each requested info level, queries the service and related lookups. It
 * merges every outcome into one BusinessResult before the lists of analysis methods and element
 * content classes are loaded. Manager_SaveExecuted deletes first, then adds, then sends only the
 * sections that CalculateSoilAnalysisInfoLevel flags as changed, and each step is skipped once the
 * previous result reports violations. GetDefaultUnit and GetDefaultMethod look in the memorized
 * dictionaries first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    public partial class InputSoilAnalysisModule : UIEntityForm.PVModule<Common.Analysis.SoilAnalysis.SoilAnalysis, InputSoilAnalysis.SoilAnalysisView>
    {
        #region Methods
        /// <summary>
        /// infoLevels is a flags value, and a section runs when all of its bits are present.
        /// Sections run in the fixed order Description, Granulometry, Elements, Micronutrients, so
        /// passing Description | Elements makes two service calls. A failing section does not stop
        /// later ones; its violations wait in businessResult.
        /// </summary>
        public void LoadData(Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels infoLevels)
        {
            // Collects violations from every service and lookup call up to the list loads below;
            // nothing in this method throws them before that point.
            var businessResult = new Data.BusinessResult();

            #region Preprocessing

            // Load filter settings to search last entered sample on FarmGroup
            if (!_isFilterLoaded)
            {
                // _isFilterLoaded makes this happen once per module instance, so later LoadData
                // calls reuse whatever BusinessFilterModule loaded the first time.
                BusinessFilterModule.LoadFilter();
                _isFilterLoaded = true;
            }

            // Load number of farms by FarmGroup on filter settings
            if (Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() == Common.CustomerKind.Concern)
            {
                var filter = new Common.Third.Farm.LookupFarmGroupFilter();
                // Duplicate ids in DefaultFilter.FarmGroupIds collapse in the HashSet, so each
                // farm group is requested once.
                filter.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmGroupIds);
                filter.LoadingLevel = Common.LoadingLevel.Entity;

                var result = InstanceFor<Core.Third.Farm.LookupFarmGroupDataProvider>(Core.Third.Farm.LookupFarmGroupDataProvider.Description).GetEntities(filter, out var innerResult);

                businessResult.Merge(innerResult);

                // Than, the count of companies is of different FarmGroupIds is relevant in case of UserRole equals Concern
                if (innerResult.IsSuccess)
                {
                    // Counts the distinct companies that own the filtered farm groups: groups A
                    // and B in one company plus C in another give 2. When the lookup fails, the
                    // property keeps its previous value.
                    DefaultFilterSettingsFarmGroupCompaniesCount = result.GroupBy(x => x.CompanyId).Count();
                }
            }

            #endregion

            if ((infoLevels & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description)
            {
                // Unlike the section loads below, no single analysis id is given here. The
                // selection comes from DefaultFilter, and the analyses are loaded at ChildEntities
                // level.
                var loadResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance.LoadSoilAnalyses(new Common.Analysis.SoilAnalysis.SoilAnalysisFilter { SoilAnalysisId = System.Guid.Empty, LoadingLevel = Common.LoadingLevel.ChildEntities, DefaultFilterSettings = DefaultFilter, SoilAnalysisInfoLevels = Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description });
                businessResult.Merge(loadResult);
                var soilAnalysis = loadResult.Value;
                // A null value, for example after a failed call, becomes an empty collection so
                // that the loop and CurrentEntities.LoadFrom still run; the failure is already
                // merged.
                if (soilAnalysis == null)
                {
                    soilAnalysis = new Common.Analysis.SoilAnalysis.SoilAnalysisCollection();
                }

                // Get laboratories and farm groups referenced by soil analyses
                var laboratoryIds = new HashSet<Guid>();
                // The HashSets keep each referenced laboratory or farm group once, however many
                // analyses share it.
                var farmGroupIds = new HashSet<Guid>();
                foreach (var field in soilAnalysis)
                {
                    // LaboratoryId is nullable, hence .Value after the null-or-empty check, while
                    // FarmGroupId is added as it is.
                    if (!GuidHelper.IsNullOrEmpty(field.Description.LaboratoryId))
                    {
                        laboratoryIds.Add(field.Description.LaboratoryId.Value);
                    }
                    if (!GuidHelper.IsNullOrEmpty(field.Description.FarmGroupId))
                    {
                        farmGroupIds.Add(field.Description.FarmGroupId);
                    }
                }

                // The lookups run only when at least one id was found; with no analyses, both are
                // skipped and only LoadFrom runs.
                if (laboratoryIds.Count > 0)
                {
                    // Load laboratory analysis information
                    var laboratoryFilter = new Common.Third.ExternalThird.LookupExternalThirdFilter();
                    laboratoryFilter.IdsToLoad = laboratoryIds;
                    laboratoryFilter.LoadingLevel = Common.LoadingLevel.Entity;
                    InstanceFor<Core.Third.ExternalThird.LookupExternalThirdDataProvider>(Core.Third.ExternalThird.LookupExternalThirdDataProvider.Description).GetEntities(laboratoryFilter, out var result);
                    businessResult.Merge(result);
                }

                if (farmGroupIds.Count > 0)
                {
                    // Load farm group analysis information
                    var farmGroupFilter = new Common.Third.Farm.LookupFarmGroupFilter();
                    farmGroupFilter.IdsToLoad = farmGroupIds;
                    farmGroupFilter.LoadingLevel = Common.LoadingLevel.Entity;
                    InstanceFor<Core.Third.Farm.LookupFarmGroupDataProvider>(Core.Third.Farm.LookupFarmGroupDataProvider.Description).GetEntities(farmGroupFilter, out var result);
                    businessResult.Merge(result);
                }

                // Manage information at "description" level
                CurrentEntities.LoadFrom(soilAnalysis);
            }

            if ((infoLevels & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry)
            {
                // The section loads need CurrentItems.CurrentItem to be set. Its Id selects the
                // one analysis whose section is read, with no default filter and at List level.
                var loadResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance.LoadSoilAnalyses(new Common.Analysis.SoilAnalysis.SoilAnalysisFilter { SoilAnalysisId = CurrentItems.CurrentItem.Id, LoadingLevel = Common.LoadingLevel.List, DefaultFilterSettings = null, SoilAnalysisInfoLevels = Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry });
                businessResult.Merge(loadResult);
                var soilAnalysis = loadResult.Value;

                // A failed load that returns no collection is skipped; its violations stay in
                // businessResult.
                if (soilAnalysis != null && soilAnalysis.Any())
                {
                    // Get granulomtry information
                    var granulometry = soilAnalysis.First().Granulometry;
                    // Load units linked to granulometry
                    var lookupUnitDataProvider = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription);
                    // Units are requested with no id restriction at ChildEntities level, and the
                    // lookup result is merged with the others.
                    lookupUnitDataProvider.GetEntities(new Common.List.Unit.LookupUnitFilter { LoadingLevel = Common.LoadingLevel.ChildEntities }, out var innerResult);
                    businessResult.Merge(innerResult);

                    // Only the first analysis in the returned collection is used, and its
                    // Granulometry replaces whatever the current entity held.
                    CurrentItems.CurrentItem.Entity.Granulometry = granulometry;
                }
            }

            if ((infoLevels & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements)
            {
                // Same pattern as Granulometry: load by the current item's id, skip when the value
                // is null or empty, load units, then assign the first result's Elements to the
                // current entity.
                var loadResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance.LoadSoilAnalyses(new Common.Analysis.SoilAnalysis.SoilAnalysisFilter { SoilAnalysisId = CurrentItems.CurrentItem.Id, LoadingLevel = Common.LoadingLevel.List, DefaultFilterSettings = null, SoilAnalysisInfoLevels = Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements });
                businessResult.Merge(loadResult);
                var soilAnalysis = loadResult.Value;
                if (soilAnalysis != null && soilAnalysis.Any())
                {
                    // Get elements
                    var elements = soilAnalysis.First().Elements;
                    // Load units linked to elements
                    var lookupUnitDataProvider = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription);
                    lookupUnitDataProvider.GetEntities(new Common.List.Unit.LookupUnitFilter { LoadingLevel = Common.LoadingLevel.ChildEntities }, out var innerResult);
                    businessResult.Merge(innerResult);

                    CurrentItems.CurrentItem.Entity.Elements = elements;
                }
            }

            if ((infoLevels & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients)
            {
                // Same pattern again for Micronutrients: the first returned analysis supplies the
                // section assigned to the current entity, after the unit lookup is merged.
                var loadResult = Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance.LoadSoilAnalyses(new Common.Analysis.SoilAnalysis.SoilAnalysisFilter { SoilAnalysisId = CurrentItems.CurrentItem.Id, LoadingLevel = Common.LoadingLevel.List, DefaultFilterSettings = null, SoilAnalysisInfoLevels = Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients });
                businessResult.Merge(loadResult);
                var soilAnalysis = loadResult.Value;
                if (soilAnalysis != null && soilAnalysis.Any())
                {
                    // Get Micronutrients
                    var Micronutrients = soilAnalysis.First().Micronutrients;
                    // Load units linked to Micronutrients
                    var lookupUnitDataProvider = InstanceFor<List.Unit.LookupUnitDataProvider>(List.Unit.LookupUnitDataProvider.ApplicationDescription);
                    lookupUnitDataProvider.GetEntities(new Common.List.Unit.LookupUnitFilter { LoadingLevel = Common.LoadingLevel.ChildEntities }, out var innerResult);
                    businessResult.Merge(innerResult);

                    CurrentItems.CurrentItem.Entity.Micronutrients = Micronutrients;
                }
            }

            // Manage all information in parallel mode
            var loadingListManager = new Core.UIManager.LoadingListManager<Common.Analysis.SoilAnalysis.SoilAnalysis>();
            // Analysis data methods are filtered by the solution's country code, upper-cased with
            // the invariant culture so the value does not change with the user's culture settings.
            loadingListManager.GetEntities<Common.Analysis.SoilAnalysis.LookupAnalysisDataMethodFilter>(new Common.Analysis.SoilAnalysis.LookupAnalysisDataMethodFilter { LoadingLevel = Common.LoadingLevel.ChildEntities, CountryCode = Common.Right.FunctionManagerClientHelper.GetSolutionCountryCode().ToUpperInvariant()});
            // The list load result is merged into businessResult, so violations merged earlier in
            // this method are checked together with the list loads before throwing.
            loadingListManager.LoadEntities(this, out var loadingResult);
            businessResult.Merge(loadingResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            // Manage all information in parallel mode
            loadingListManager.GetEntities<Common.Analysis.LookupElementContentClassFilter>(new Common.Analysis.LookupElementContentClassFilter { LoadingLevel = Common.LoadingLevel.ChildEntities });
            // The second load overwrites businessResult; methods and content classes load in
            // two separate passes, and a violation in the first stops the second.
            loadingListManager.LoadEntities(this, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Handles the manager's save. e.Success reports whether the final businessResult is free
        /// of violations, and the map refresh runs only then. businessResult is reassigned by each
        /// service call, so the object checked at the end is the one from the last call made.
        /// </summary>
        private void Manager_SaveExecuted(object sender, Lanlavik.Windows.Data.ExecutedEventArgs e)
        {
            var businessResult = new Data.BusinessResult();

            // While a move tool is active, only the moved geometries are saved; pending analysis
            // adds, edits and deletes are not sent in this branch.
            if (MoveTool != null)
            {
                SaveMoveGeometries(businessResult);
            }
            else
            {
                // Create two collection for AddOrModify
                // The first is to retrieve the added entities of current view
                // The second is to retrieve the modified item of current view

                // In first case, there are all fields
                var addedCollection = new Common.Analysis.SoilAnalysis.SoilAnalysisCollection();
                // In second case, there are fields that have been modified
                var modifiedCollection = new Common.Analysis.SoilAnalysis.SoilAnalysisCollection();

                // Delete entities
                if (DeletedEntities.Count > 0)
                {
                    var soilAnalysisDeleteManager = new SoilAnalysisDeleteManager(this);

                    // TryDeleteEntities replaces businessResult, and when it reports violations
                    // the add and update calls below are skipped.
                    soilAnalysisDeleteManager.TryDeleteEntities(out businessResult);
                }

                // Manage AddOrUpdate for added soil analysis
                addedCollection.AddRange(CurrentItems.Where(item => item.IsAdded).Select(view => view.Entity));

                // Remove deleted analysis because if we delete an analysis and we update it we must not update the analysis
                addedCollection.RemoveAll(item => DeletedEntities.Select(analys => analys.Id).Contains(item.Id));

                // After the RemoveAll above, adding A and B and then deleting B sends only A. The
                // add call's out parameter replaces businessResult again, so the update step below
                // depends on the add's outcome.
                if (!businessResult.HasViolations() && addedCollection.Any())
                {
                    Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance
                        .AddSoilAnalyses(addedCollection, GetAddedMapObjects(), ActiveSheetId, out businessResult);

                    // The current item's farm group becomes the default farm group, and its dates
                    // and laboratory are kept for later entries. This needs both a default filter
                    // and a current item, and it runs whether or not the add call reported
                    // violations.
                    if (DefaultFilter != null && CurrentItems.CurrentItem != null)
                    {
                        Common.Settings.DefaultFilterSettingsHelper.SetDefaultFarmGroupId(DefaultFilter, CurrentItems.CurrentItem.Description.FarmGroupId);

                        _lastAnalysisDate = CurrentItems.CurrentItem.Description.Date;
                        _lastCollectDate = CurrentItems.CurrentItem.Description.CollectDate;
                        _lastLaboratoryId = CurrentItems.CurrentItem.Description.LaboratoryId;
                    }

                    // LastOrDefault picks the last added analysis; it is non-null here because
                    // addedCollection.Any() held.
                    MemorizeSoilAnalysisUnits(addedCollection.LastOrDefault());
                    MemorizeSoilAnalysisMethods(addedCollection.LastOrDefault());

                    // Element content classes are memorized only when the function looked up by
                    // code "238" grants a right other than None.
                    if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("238").RightType != Lanlavik.Rights.RightType.None)
                    {
                        MemorizeElementContentClasses(addedCollection.LastOrDefault());
                    }
                }

                // Manage AddOrUpdate for modified soil analyses
                var soilAnalysisInfoLevel = CalculateSoilAnalysisInfoLevel(CurrentItems.Where(item => item.IsModified));
                // Each modified analysis is rebuilt with only Id, MapObjectId and the sections
                // flagged for the whole batch. If one analysis has changed Elements, every
                // modified analysis carries its Elements to the update.
                foreach (var analysis in CurrentItems.Where(item => item.IsModified).Select(view => view.Entity))
                {
                    var minimalAnalysis = new Common.Analysis.SoilAnalysis.SoilAnalysis { Id = analysis.Id, MapObjectId = analysis.MapObjectId };

                    if ((soilAnalysisInfoLevel & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description)
                    {
                        minimalAnalysis.Description = analysis.Description;
                    }
                    if ((soilAnalysisInfoLevel & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry)
                    {
                        minimalAnalysis.Granulometry = analysis.Granulometry;
                    }
                    if ((soilAnalysisInfoLevel & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements)
                    {
                        minimalAnalysis.Elements = analysis.Elements;
                    }
                    if ((soilAnalysisInfoLevel & Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients) == Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients)
                    {
                        minimalAnalysis.Micronutrients = analysis.Micronutrients;
                    }

                    modifiedCollection.Add(minimalAnalysis);
                }

                // The update is sent with the same batch-wide info level, together with both the
                // modified and the added map objects.
                if (!businessResult.HasViolations() && modifiedCollection.Any())
                {
                    Lanlavik.ServiceModel.ServiceProviderHelper<Core.Analysis.SoilAnalysis.IInputSoilAnalysisService>.Instance.UpdateSoilAnalyses(modifiedCollection, soilAnalysisInfoLevel, GetModifiedMapObjects(), GetAddedMapObjects(), GetActiveSheetId(), out businessResult);
                }
            }
            // ThrowBusinessResult receives the result from whichever step ran last, and e.Success
            // is computed from that same object afterward.
            ThrowBusinessResult(businessResult);

            e.Success = !businessResult.HasViolations();

            if (e.Success)
            {
                var updatedMapObjectIds = new List<Guid>();
                // Only map objects of added and modified entities with a non-empty MapObjectId are
                // refreshed; analyses without a map object are left out.
                updatedMapObjectIds
                    .AddRange(AddedEntities.Where(field => field.MapObjectId != Guid.Empty).Select(field => field.MapObjectId));
                updatedMapObjectIds
                    .AddRange(ModifiedEntities.Where(field => field.MapObjectId != Guid.Empty).Select(field => field.MapObjectId));
                RefreshMapAspects(updatedMapObjectIds);
                RefreshLabels(updatedMapObjectIds);
                RefreshLegend();
            }
        }

        /// <summary>
        /// Returns the OR of the sections changed across all given views, and an empty sequence
        /// gives 0. A view whose own IsModified is true adds Description even when only another
        /// section changed, so a view with only Granulometry modified yields Description |
        /// Granulometry. Null views are skipped.
        /// </summary>
        private Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels CalculateSoilAnalysisInfoLevel(IEnumerable<InputSoilAnalysis.SoilAnalysisView> soilAnalyses)
        {
            Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels soilAnalysisInfoLevel = 0;

            foreach (var view in soilAnalyses)
            {
                if (view != null && view.IsModified)
                {
                    soilAnalysisInfoLevel |= Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description;
                }
                if (view?.Description != null && view.Description.IsModified)
                {
                    soilAnalysisInfoLevel |= Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Description;
                }
                if (view?.Granulometry != null && view.Granulometry.IsModified)
                {
                    soilAnalysisInfoLevel |= Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Granulometry;
                }
                if (view?.Elements != null && view.Elements.IsModified)
                {
                    soilAnalysisInfoLevel |= Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Elements;
                }
                if (view?.Micronutrients != null && view.Micronutrients.IsModified)
                {
                    soilAnalysisInfoLevel |= Common.Analysis.SoilAnalysis.SoilAnalysisInfoLevels.Micronutrients;
                }
            }

            return soilAnalysisInfoLevel;
        }

        /// <summary>
        /// A memorized unit for the code is used first. Otherwise the code is parsed as an
        /// invariant-culture integer and matched against AnalysisDatas ids. A non-numeric code
        /// throws FormatException, and an id with no match throws InvalidOperationException from
        /// First.
        /// </summary>
        private Guid GetDefaultUnit(string analysisDataCode)
        {
            if (MemorizedSoilAnalysisUnits.ContainsKey(analysisDataCode))
            {
                return MemorizedSoilAnalysisUnits[analysisDataCode];
            }

            var analysisDataId = Convert.ToInt32(analysisDataCode, System.Globalization.CultureInfo.InvariantCulture);
            return AnalysisDatas
                .Where(analysisData => analysisData.Id == analysisDataId).Select(analysisData => analysisData.DefaultUnitId)
                .First();
        }

        /// <summary>
        /// Returns the memorized method for the code, or null when none was memorized. Unlike
        /// GetDefaultUnit, there is no fallback to AnalysisDatas.
        /// </summary>
        private int? GetDefaultMethod(string analysisDataCode)
        {
            if (MemorizedSoilAnalysisMethods.ContainsKey(analysisDataCode))
            {
                return MemorizedSoilAnalysisMethods[analysisDataCode];
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
