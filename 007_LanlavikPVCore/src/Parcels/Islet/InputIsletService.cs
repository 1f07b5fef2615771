/*
 * Provides the server-side operations on islets: create, update, delete, cut, merge, count and
 * load them, and copy them into islet, plot, secondary-object and spreading-unit maps. Each public
 * method builds its own BusinessResult and passes that object to rule services and DAL services,
 * which add violations to it. Later steps run, and sessions or transactions are completed, only
 * while that result has no violations or is still successful. Many methods first read the caller's
 * rights through ComputeRightDalService.GetFunctions and let specific functions switch behaviour
 * on or off. The update path also clears PAC fields on the plots of islets whose city's department
 * does not allow them.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet.ALRARIX;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.PAC;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.List.ZNT;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Progiciel.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Resources;
using System.Collections.Generic;
using Lanlavik.IC.Core;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    using Islet = Lanlavik.PV.Common.Parcels.Islet.Islet;
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// This Service manage Enties of Islet.
    /// </summary>
    public class InputIsletService : ServiceBase, IInputIsletService
    {
        #region Public

        #region Create

        /// <summary>
        /// Adds a single islet with no map object and an empty sheet id. The rights are read
        /// without a connection, the islet is checked by IsletRuleService, and only then is it
        /// stored. Unlike AddIslets, no code is assigned here, so the islet must already carry
        /// whatever the checks require.
        /// </summary>
        public BusinessResult AddIslet(Islet islet)
        {
            ParameterHelper.CheckNullParameter(islet, "islet");

            BusinessResult businessResult = new BusinessResult();

            // The rule service and the DAL both work on lists, so the single islet is wrapped in
            // one.
            List<Islet> islets = new List<Islet>();
            islets.Add(islet);

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult);

            IsletRuleService isletRuleService = new IsletRuleService();
            // Islet checks
            isletRuleService.CheckIslets(islets, functionManager, businessResult);


            // Any violation raised by the checks stops the insert, and the result holding those
            // violations is returned to the caller.
            if (!businessResult.HasViolations())
            {
                businessResult.Merge(new IsletDalService().AddIslets(islets, new List<PVMapObject>(), Guid.Empty));
            }

            return businessResult;
        }

        /// <summary>
        /// Assigns codes, checks and inserts a batch of islets inside one data access session, so
        /// the rights read, the code assignment, the checks and the insert all share the same
        /// connection.
        /// </summary>
        public BusinessResult AddIslets(List<Islet> islets, List<PVMapObject> mapObjects, Guid sheetId)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(businessResult))
            {
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(session.Connection as Connect, businessResult);
                // Codes are assigned only when function "239" grants any right other than None.
                // This is done before the checks run, so the checks see the assigned codes.
                if (functionManager.GetFunction("239").RightType != RightType.None)
                {
                    // Passes null as the set of codes already taken. The copy path passes a set
                    // here instead, so this call relies only on the connection it is given.
                    IsletRuleService.AssignCode(islets, null, session.Connection, businessResult);
                }

                IsletRuleService isletRuleService = new IsletRuleService();
                // Islet checks
                isletRuleService.CheckIslets(islets, functionManager, businessResult, session.Connection);

                // The insert is skipped when the checks produced violations, and the whole batch
                // is then rejected together.
                if (!businessResult.HasViolations())
                {
                    businessResult.Merge(new IsletDalService().AddIslets(islets, mapObjects, sheetId, session.Connection));
                }

                // The session is completed only on success, so a failure in code assignment,
                // checks or insert leaves all of the batch's writes uncompleted.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }

                return businessResult;
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the given islets by id through the DAL. The filter asks for the Needs info level
        /// and no connection is passed. The out result holds only what the DAL reports, because
        /// there are no rule checks on this path.
        /// </summary>
        public void DeleteIslets(List<Guid> idIslets, out BusinessResult businessResult)
        {
            // PARAMETERS CHECKS
            ParameterHelper.CheckNullParameter(idIslets, "idIslets");

            // INITIALIZATIONS
            businessResult = new BusinessResult();

            // DELETION
            businessResult.Merge(new IsletDalService().DeleteIslets(idIslets, new IsletFilter
            {
                FilterInfoLevels = FilterInfoLevels.Needs
            }, null));
        }

        #endregion

        #region Cut

        /// <summary>
        /// Cut islets.
        /// </summary>
        /// <param name="cuttedIds">list of ids of the islets to cut</param>
        /// <param name="cuts">list of cuts contains ids and search nbgon, filled by user</param>
        /// <returns>cutting result</returns>
        public BusinessResult Cut(List<Guid> cuttedIds, List<IsletMapObject> cuts)
        {
            // Every step of the cut writes into this single result, so a violation raised anywhere
            // inside SaveCut.Run keeps the session from being completed.
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(businessResult))
            {
                // SaveCut carries the session connection and the shared result as state, and Run
                // uses them for the whole operation.
                var saveCut = new SaveCut
                {
                    Connect = session.Connection as Connect,
                    Br = businessResult,
                };
                // The rights are loaded after the initializer because they need the Connect object
                // that was just stored on saveCut.
                saveCut.Fcts = ComputeRightDalService.GetFunctions(saveCut.Connect, businessResult);

                // Run receives the ids of the islets being cut and the user-drawn cut shapes, and
                // does all the reading and writing.
                saveCut.Run(cuttedIds, cuts);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region Load

        /// <summary>
        /// Get input threshold.
        /// </summary>
        /// <returns>input threshold</returns>
        public BusinessResult<Int32> InputThreshold()
        {
            // The threshold is read inside its own session, which is completed only when the read
            // succeeds. On failure Value keeps whatever the DAL returned.
            BusinessResult<Int32> br = new BusinessResult<Int32>();

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(br))
            {
                br.Value = IsletDalService.InputThreshold(session.Connection as Connect, br);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary> Count islets. </summary>
        /// <param name="filter"> filter islet. </param>
        /// <returns>number of islets.</returns>
        public BusinessResult<int> Count(IsletFilter filter)
        {
            // Counts the islets matched by the filter inside one session. The count is set on
            // Value even when the result reports a failure.
            BusinessResult<int> br = new BusinessResult<int>();
            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(br))
            {
                br.Value = IsletDalService.Count(filter, session.Connection as Connect, br);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        #endregion

        #region Update

        /// <summary>
        /// Despite the region name, this only reads data. Value starts as an empty list, so a
        /// caller that gets a failed result still finds a list rather than null.
        /// </summary>
        public BusinessResult<List<Islet>> Load(IsletFilter filter)
        {
            BusinessResult<List<Islet>> br = new BusinessResult<List<Islet>>();
            br.Value = new List<Islet>();

            using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(br))
            {
                // LoadNoSync fills the list passed in, rather than returning a new one.
                IsletDalService.LoadNoSync(filter, br.Value, session.Connection as Connect, br);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Updates a single islet, following the same order as AddIslet: read the rights with no
        /// connection, check, then write only when there are no violations. No map object is passed
        /// and the sheet id is empty.
        /// </summary>
        public void UpdateIslet(Islet islet, out BusinessResult businessResult)
        {
            // PARAMETERS CHECKS
            ParameterHelper.CheckNullParameter(islet, "islet");

            // INITIALIZATIONS
            businessResult = new BusinessResult();
            // An IsletCollection is used here, while UpdateIslets takes a List. Both are handed to
            // the same CheckIslets and UpdateIslets calls.
            IsletCollection isletsToUpdate = new IsletCollection();
            isletsToUpdate.Add(islet);

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult);

            IsletRuleService isletRuleService = new IsletRuleService();
            // Isletschecks
            isletRuleService.CheckIslets(isletsToUpdate, functionManager, businessResult);

            // UPDATE                                   
            if (!businessResult.HasViolations())
            {
                IsletDalService.UpdateIslets(isletsToUpdate, new List<PVMapObject>(), Guid.Empty, businessResult);
            }
        }

        /// <summary>
        /// Checks a batch of islets, clears the PAC fields that their cities' departments do not
        /// allow on the linked plots, and then saves the islets together with their map objects on
        /// the given sheet.
        /// </summary>
        public void UpdateIslets(IsletFilter isletFilter, List<Islet> islets, List<PVMapObject> mapObjects, Guid sheetId, out BusinessResult businessResult)
        {
            // PARAMETERS CHECKS
            ParameterHelper.CheckNullParameter(islets, "islets");

            // INITIALIZATIONS
            businessResult = new BusinessResult();

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult);
            IsletRuleService isletRuleService = new IsletRuleService();
            // Islet checks
            isletRuleService.CheckIslets(islets, functionManager, businessResult);

            // The PAC reset runs only for islets that passed the checks, because the plots it
            // rewrites belong to those islets.
            if (!businessResult.HasViolations())
            {
                // The assignment replaces the result object with the one ResetPACProperties
                // returns. From here on, the update step is gated only by what that method
                // reported.
                businessResult = ResetPACProperties(isletFilter, islets);
            }

            // UPDATE                                   
            if (!businessResult.HasViolations())
            {
                // Islets are written after their plots have been adjusted. A plot save that fails
                // blocks the islet update.
                IsletDalService.UpdateIslets(islets, mapObjects, sheetId, businessResult);
            }
        }

        /// <summary>
        /// Works out, for each islet with a city, which PAC fields its plots may keep. It then
        /// loads those plots with the caller's default filter settings and resets the fields that
        /// are not allowed. The result comes from LoadCities and collects everything that happens
        /// afterwards.
        /// </summary>
        private static BusinessResult ResetPACProperties(IsletFilter isletFilter, IList<Islet> islets)
        {
            BusinessResult businessResult;
            // Islets with no CityId never enter the map, so their plots are never loaded or
            // changed here.
            Dictionary<Guid, Guid> isletCity = GetIsletCities(islets);

            // Only the distinct city ids are requested, at lookup level, since the department code
            // is the only city data used.
            CityFilter cityFilter = new CityFilter
            {
                DataKinds = DataKinds.Required,
                IdsToLoad = new HashSet<Guid>(isletCity.Values),
                LoadingLevel = LoadingLevel.LookupInfos,
            };
            CityPVCollection cityPVCollection = new LoadLocationService().LoadCities(cityFilter, out businessResult);
            if (!businessResult.HasViolations())
            {
                List<ResetPACPropertiesParams> resetPACPropertiesParams = GetResetPACPropertiesParams(isletCity, cityPVCollection);

                // When no islet maps to a loaded city, plots are neither loaded nor saved.
                if (resetPACPropertiesParams.Count > 0)
                {
                    // The plots are selected by islet id. Loading them with map info is needed
                    // because the later UpdatePlots call saves them at the same info level,
                    // including the map object.
                    PlotFilter plotFilter = new PlotFilter
                    {
                        DefaultFilterSettings = isletFilter.DefaultFilterSettings,
                        LoadingLevel = LoadingLevel.Searching_MapInfos,
                        IsletIds = resetPACPropertiesParams.Select(item => item.Id).ToList()
                    };
                    // The plot load writes into the same result, so a failure here makes
                    // ResetPACPropertiesForPlots return without saving.
                    PlotCollection plotCollection = new PlotDalService().LoadPlots(plotFilter, PlotInfoLevels.Location_PAC_Description_Needs_MapObject, businessResult);

                    ResetPACPropertiesForPlots(businessResult, resetPACPropertiesParams, plotFilter, plotCollection);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Applies the reset flags to each loaded plot and saves the whole collection in one
        /// UpdatePlots call. It does nothing when the result is already unsuccessful or when there
        /// are no plots.
        /// </summary>
        private static void ResetPACPropertiesForPlots(BusinessResult businessResult, List<ResetPACPropertiesParams> resetPACPropertiesParams, PlotFilter filter, PlotCollection plots)
        {
            if (!businessResult.IsSuccess)
            {
                return;
            }

            if (plots != null && plots.Count > 0)
            {
                foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in plots)
                {
                    // This default has both flags false, so a plot without an islet id keeps its
                    // PAC values while still being part of the save.
                    ResetPACPropertiesParams resetItem = new ResetPACPropertiesParams();

                    if (!GuidHelper.IsNullOrEmpty(plot.PlotDescription.IsletId))
                    {
                        // When no flag entry matches the plot's islet, resetItem becomes null and
                        // the plot is left unchanged by the next check.
                        resetItem = resetPACPropertiesParams.FirstOrDefault(item => plot.PlotDescription.IsletId.Value == item.Id);
                    }

                    // Plots without PAC data are skipped. Their copies are still saved along with
                    // the rest.
                    if (plot.PlotPAC != null && resetItem != null)
                    {
                        if (resetItem.ResetPP)
                        {
                            // When the city is not in a department that allows these fields, both
                            // PP conversion and PP plowing are set to null. For example, a plot
                            // whose islet's city fails IsPPDepartment loses both values.
                            plot.PlotPAC.PPConversion = null;
                            plot.PlotPAC.PPPlowing = null;
                        }
                        if (resetItem.ResetMandatoryReimplantation)
                        {
                            // The mandatory reimplantation field is reset to false rather than
                            // null, because it is a flag.
                            plot.PlotPAC.MandatoryReimplantation = false;
                        }
                    }
                }

                // The full collection is saved, changed or not, with no map objects, an empty
                // sheet id and the same info level that was used to load it.
                businessResult.Merge(new PlotDalService().UpdatePlots(filter, plots, new List<PVMapObject>(), Guid.Empty, PlotInfoLevels.Location_PAC_Description_Needs_MapObject, null, null));
            }
        }

        /// <summary>
        /// Builds a map from islet id to city id for the islets that have a CityId. Dictionary.Add
        /// throws ArgumentException when the same islet id appears twice, and the Guid constructor
        /// throws FormatException when CityId is not a valid GUID string.
        /// </summary>
        private static Dictionary<Guid, Guid> GetIsletCities(IEnumerable<Islet> islets)
        {
            Dictionary<Guid, Guid> dictionaryIsletCity = new Dictionary<Guid, Guid>();
            foreach (Islet islet in islets)
            {
                if (!string.IsNullOrEmpty(islet.CityId))
                {
                    dictionaryIsletCity.Add(islet.Id, new Guid(islet.CityId));
                }
            }
            return dictionaryIsletCity;
        }

        /// <summary>
        /// Turns each islet-to-city pair into one flag entry. The city's RegionLevel2LocationCode
        /// is tested against the two PACRules department checks, and each flag is set when its
        /// check fails. For example, a city that passes IsPPDepartment but fails
        /// IsMandatoryReimplantationDepartment gives ResetPP false and ResetMandatoryReimplantation
        /// true.
        /// </summary>
        private static List<ResetPACPropertiesParams> GetResetPACPropertiesParams(Dictionary<Guid, Guid> isletCity, CityPVCollection cityPVs)
        {
            List<ResetPACPropertiesParams> resetPACPropertiesParams = new List<ResetPACPropertiesParams>();

            foreach (KeyValuePair<Guid, Guid> entry in isletCity)
            {
                bool resetPP = false;
                bool resetMandatoryReimplantation = false;

                // Matches the loaded city with GuidHelper.IsEqual against the city id stored for
                // the islet.
                var cityPV = cityPVs.First(item => GuidHelper.IsEqual(item.Id, entry.Value));
                if (cityPV != null)
                {
                    if (!PACRules.IsPPDepartment(cityPV.RegionLevel2LocationCode))
                    {
                        resetPP = true;
                    }
                    if (!PACRules.IsMandatoryReimplantationDepartment(cityPV.RegionLevel2LocationCode))
                    {
                        resetMandatoryReimplantation = true;
                    }
                    // An entry is added for each islet whose city was found, even when both flags
                    // are false. That islet's plots are then loaded and saved unchanged.
                    resetPACPropertiesParams.Add(new ResetPACPropertiesParams { Id = entry.Key, ResetPP = resetPP, ResetMandatoryReimplantation = resetMandatoryReimplantation });
                }
            }

            return resetPACPropertiesParams;
        }

        /// <summary>
        /// One islet's instructions for ResetPACPropertiesForPlots: Id is the islet id matched
        /// against PlotDescription.IsletId, and each flag says which PAC fields to clear on that
        /// islet's plots.
        /// </summary>
        internal sealed class ResetPACPropertiesParams
        {
            public Guid Id { get; set; }
            public bool ResetPP { get; set; }
            public bool ResetMandatoryReimplantation { get; set; }
        }

        #endregion

        #region General Features on Islet

        /// <summary>
        /// Gets max code used of the island from last value
        /// </summary>
        /// <param name="farmId">farm id</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <param name="isletKind">islet kind</param>
        /// <param name="businessResult">list server violations</param>
        /// <returns>max code used</returns>
        public int GetLastIsletCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, out BusinessResult businessResult)
        {
            // The result is created here and filled by the DAL, which also computes the returned
            // code. No connection is passed.
            businessResult = new BusinessResult();

            return IsletDalService.GetLastCode(farmId, harvestYearId, isletKind, null, businessResult);
        }

        /// <summary>
        /// Gets max AN code used of the island from last value
        /// </summary>
        /// <param name="farmId">farm id</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <param name="isletKind">islet kind</param>
        /// <param name="businessResult">list server violations</param>
        /// <returns>max code used</returns>
        public long GetLastIsletANCode(Guid farmId, Guid harvestYearId, PVIsletKinds isletKind, out BusinessResult businessResult)
        {
            // Same as GetLastIsletCode, but for the AN code. It returns a long, while the plain
            // code is an int.
            businessResult = new BusinessResult();

            return IsletDalService.GetLastANCode(farmId, harvestYearId, isletKind, null, businessResult);
        }

        /// <summary>
        /// Checks whether islet code is used or not in farm and year.
        /// </summary>
        /// <param name="code">islet code</param>
        /// <param name="pVIsletKind">islet pv kind</param>
        /// <param name="harvestYearId">harvest year id</param>
        /// <param name="farmId">farm id</param>
        /// <param name="br">list of server violations</param>
        /// <returns>whether islet code is used or not</returns>
        public bool CodeIsUsed(Int32? code, PVIsletKinds pVIsletKind, Guid harvestYearId, Guid farmId, out BusinessResult br)
        {
            // A new DAL instance answers the question with the given kind, year and farm. The
            // result is filled by that call alone.
            IsletDalService dalService = new IsletDalService();
            br = new BusinessResult();
            return dalService.CodeIsUsed(code, pVIsletKind, harvestYearId, farmId, br);
        }

        /// <summary>
        /// Return islet id
        /// </summary>
        /// <param name="mapObject">Mapobject with informations to found islet</param>
        /// <param name="filter">Filter</param>
        /// <param name="businessResult">Business result</param>
        /// <returns>Islet id</returns>
        public Guid GetIsletId(Lanlavik.PV.Common.Map.PVMapObject mapObject, IsletFilter filter, out BusinessResult businessResult)
        {
            // Both arguments are checked before the result exists. Map object lookup and filtering
            // are left entirely to IsletDalService.GetIsletId.
            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(mapObject, "mapObject");

            businessResult = new BusinessResult();

            // The result was just created, so this check does not stop the call that follows.
            if (businessResult.HasViolations())
                return Guid.Empty;

            return IsletDalService.GetIsletId(mapObject, filter, businessResult);
        }

        #endregion

        #region Copy - Paste

        /// <summary>
        /// Copie des îlots dans la carte des îlots
        /// </summary>
        /// <param name="isletIds">liste des îlots à copier</param>
        /// <param name="copyToSettings">paramétrage de la copie</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>liste des ids d'islets copiés et résultat de la copie</returns>
        public CopyToResult CopyIsletsToIslets(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult)
        {
            // Copies islets into the islet map of the destination farm and year. Each clone gets
            // new ids, the destination kind and no aspect. Codes and AN codes already used in the
            // destination are cleared and then reassigned, and the map objects are re-keyed to the
            // new ids before everything is added in one DAL call.
            businessResult = new BusinessResult();
            CopyToResult copyIsletsResult = new CopyToResult();

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult);
            // When function "239" grants any right, AN codes are compared with the destination and
            // reassigned as well. Otherwise only the numeric codes are handled.
            bool isIsletCodeAutomatic = functionManager.GetFunction("239").RightType != RightType.None;

            // Loading no islets, or failing to load them, returns an empty CopyToResult with
            // nothing written.
            var islets = LoadIsletsToCopy(isletIds, businessResult);

            if (!businessResult.IsSuccess || islets == null || islets.Count == 0)
            {
                return copyIsletsResult;
            }

            // Loads the islets already in the destination farm and year with the kind the copies
            // will get: BMP when GenerateTrace is set, PAC otherwise. Their codes are the ones a
            // copy must not reuse.
            var destinationIslets = IsletDalService.LoadNoSync(IsletFilter.CreateFromFarmsHarvestYear(copyToSettings.DestinationFarmId.Yield(),
                copyToSettings.DestinationHarvestYearId,
                copyToSettings.GenerateTrace ? PVIsletKinds.BMP : PVIsletKinds.PAC), null, businessResult);

            if (!businessResult.IsSuccess)
            {
                return copyIsletsResult;
            }

            List<Islet> isletsToCreate = new List<Islet>();
            List<Guid> mapObjectIdsToCopy = new List<Guid>();
            Dictionary<Guid, Guid> isletMapObjectIdDictionary = new Dictionary<Guid, Guid>();

            Islet islet;
            copyIsletsResult.NameGenerated = false;

            if (!businessResult.IsSuccess)
            {
                return copyIsletsResult;
            }

            // Reads Code.Value from every destination islet, so each of them must carry a code. AN
            // codes are collected as strings, and null is kept too.
            var destinationCodes = new HashSet<Int32>(destinationIslets.Select(item => item.Code.Value));
            var destinationANCodes = new HashSet<String>(destinationIslets.Select(item => item.ANCode));

            foreach (Islet oldIslet in islets)
            {
                // Each copy starts as a clone of the source and then gets its own id. It also gets
                // the destination farm, year and kind, and its Aspect is cleared.
                islet = oldIslet.Clone();
                islet.Id = Guid.NewGuid();
                islet.FarmId = copyToSettings.DestinationFarmId;
                islet.HarvestYearId = copyToSettings.DestinationHarvestYearId;
                islet.PVIsletKind = copyToSettings.GenerateTrace ? PVIsletKinds.BMP : PVIsletKinds.PAC;
                islet.Aspect = null;

                // A code already used in the destination is replaced by -1, and NameGenerated is
                // raised so the caller can warn. For example, with destination codes {1, 2} and
                // source codes 2 and 5, the copy of 2 gets -1 and the copy of 5 keeps 5.
                if (destinationCodes.Contains(islet.Code.Value))
                {
                    copyIsletsResult.NameGenerated = true;
                    islet.Code = -1;
                }

                // A clashing AN code is cleared only when function "239" grants a right. Without
                // that right, AN codes are copied as they are.
                if (isIsletCodeAutomatic && destinationANCodes.Contains(islet.ANCode))
                {
                    copyIsletsResult.NameGenerated = true;
                    islet.ANCode = null;
                }

                // An islet with a map object gets a fresh map object id. The old-to-new pair is
                // recorded so the loaded geometry can be re-keyed later.
                if (!GuidHelper.IsNullOrEmpty(oldIslet.MapObjectId))
                {
                    islet.MapObjectId = Guid.NewGuid();
                    mapObjectIdsToCopy.Add(oldIslet.MapObjectId);
                    isletMapObjectIdDictionary.Add(oldIslet.MapObjectId, islet.MapObjectId);
                }

                if (businessResult.IsSuccess)
                {
                    isletsToCreate.Add(islet);
                }
                else
                {
                    return copyIsletsResult;
                }
            }

            // IsletRule.NeedCode splits the copies: those that need a code are passed to
            // AssignCode, and the codes kept by the others are given to it as the set of existing
            // codes.
            var isletsToAssignCode = isletsToCreate.Where(item => IsletRule.NeedCode(item)).ToList();
            var accessCodes = new HashSet<int>(isletsToCreate.Where(item => !IsletRule.NeedCode(item)).Select(item => item.Code.Value));
            IsletRuleService.AssignCode(isletsToAssignCode, accessCodes, null, businessResult);

            if (isIsletCodeAutomatic)
            {
                // AN codes are handled the same way, and again only under function "239".
                var isletsToAssignANCode = isletsToCreate.Where(item => IsletRule.NeedANCode(item)).ToList();
                var accessANCodes = new HashSet<string>(isletsToCreate.Where(item => !IsletRule.NeedANCode(item)).Select(item => item.ANCode));
                IsletRuleService.AssignANCode(isletsToAssignANCode, accessANCodes, null, businessResult);
            }

            List<PVMapObject> mapObjects = new List<PVMapObject>();

            if (mapObjectIdsToCopy.Any())
            {
                // Geometry is read from the source sheet using the old map object ids collected in
                // the loop.
                mapObjects = MapObjectDalService.LoadMapObjects(mapObjectIdsToCopy, copyToSettings.SourceSheetId, businessResult);
                if (!businessResult.IsSuccess)
                {
                    return copyIsletsResult;
                }

                // Re-keys each loaded map object to its new id, so AddIslets stores the geometry
                // under the copies' MapObjectId values. An id that the DAL returns without it
                // being requested would throw KeyNotFoundException.
                mapObjects.ForEach(mapObject => mapObject.Id = isletMapObjectIdDictionary[mapObject.Id]);
            }

            // All the copies and their map objects are added in one call on the destination sheet.
            businessResult.Merge(new IsletDalService().AddIslets(isletsToCreate, mapObjects, copyToSettings.DestinationSheetId));

            if (!businessResult.IsSuccess)
            {
                return copyIsletsResult;
            }
            // Both id lists follow the order of isletsToCreate. A copy that had no map object
            // contributes its empty MapObjectId.
            copyIsletsResult.CopiedMapObjectIds = isletsToCreate.Select(item => item.MapObjectId).ToList();
            copyIsletsResult.CopiedIds = isletsToCreate.Select(item => item.Id).ToList();

            return copyIsletsResult;
        }

        /// <summary>
        /// Loads the source islets by id, with no connection, into the given result.
        /// </summary>
        private static IsletCollection LoadIsletsToCopy(HashSet<Guid> isletIds, BusinessResult businessResult)
        {
            return IsletDalService.LoadNoSync(IsletFilter.CreateFromIds(isletIds), null, businessResult);
        }

        /// <summary>
        /// Copie des îlots dans la carte des parcelles
        /// </summary>
        /// <param name="isletIds">liste des îlots à copier</param>
        /// <param name="copyToSettings">paramétrage de la copie</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>liste des ids de parcelles copiées et résultat de la copie</returns>
        public CopyToResult CopyIsletsToPlots(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult)
        {
            // Copies islets into the plot map. It first makes sure the destination has matching
            // islets, and loads the lookups every plot needs: harvest year, main plot image, SPE
            // kinds, ZNT kinds and unit. It then builds and checks one plot per islet, and saves
            // all plots with their re-keyed geometry together. The first failure returns at once,
            // before anything is added.
            businessResult = new BusinessResult();
            CopyToResult copyPlotsResult = new CopyToResult();

            PlotCollection plotCollection = new PlotCollection();
            var islets = LoadIsletsToCopy(isletIds, businessResult);

            if (businessResult.HasViolations() || islets == null || islets.Count == 0)
            {
                return copyPlotsResult;
            }

            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            // CopyMissingIslets works with the destination year and farm and returns a map from
            // source islet id to destination islet id, which later links each new plot to its
            // islet.
            Dictionary<Guid, Guid> oldIsletIdNewIsletIdCopied = new CopyMissingIslets(functionManager, null, businessResult).Run(islets, copyToSettings.DestinationHarvestYearId, copyToSettings.DestinationFarmId);

            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            LoadListService loadListService = new LoadListService();
            // The out argument replaces businessResult with the object LoadHarvestYears returns.
            // First throws InvalidOperationException when the destination year is not found.
            LookupHarvestYear harvestYear = loadListService.LoadHarvestYears(new Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYearFilter
            {
                LoadingLevel = LoadingLevel.LookupInfos,
                IdsToLoad = new HashSet<Guid> { copyToSettings.DestinationHarvestYearId }
            },
            out businessResult).First();
            
            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            // The out argument again replaces businessResult, this time with the image library's
            // result.
            ImageCollection images = new ImageLibraryService().LoadImagesByConcept(Concept.Plot, out businessResult);
            
            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            // Takes the id of the image whose resource id matches this literal. First throws when
            // no such image exists.
            Guid plotMainImageId = images.Where(image => image.IdResource == "IconeParcellePrincipale").Select(image => image.Id).First();

            // SPE kinds and ZNT kinds are loaded once, before the loop, because every plot gets
            // one spreading surface per kind.
            SPEKindCollection speKinds = PlotDalService.LoadSPEKinds(LoadingLevel.LookupInfos, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            ZNTKindCollection zNTKinds = new ZNTKindDalService().LoadZNTKinds(true, null, businessResult);
            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            Plot plot;
            InitPlotParameters initPlotParameters;
            List<Guid> mapObjectIdsToCopy = new List<Guid>();
            Dictionary<Guid, Guid> mapObjectIdDictionary = new Dictionary<Guid, Guid>();

            PlotRule plotRule = new PlotRule();
            copyPlotsResult.NameGenerated = false;
            PlotSPESpreadingSurface plotSPESpreadingSurface;
            PlotZNTSpreadingSurface plotZNTSpreadingSurface;
            Int32 indiceSPE;
            string ediCode = string.Empty;

            // Collects whichever of functions "183", "138" and "275" exist, so that CheckPlot
            // checks the plots against them.
            List<FunctionPV> functions = new List<FunctionPV>();
            FunctionPV functionSIEX_Copy_Plot_Create_SpecificArea = functionManager.GetFunction("183") as FunctionPV;
            if (functionSIEX_Copy_Plot_Create_SpecificArea != null)
            {
                functions.Add(functionSIEX_Copy_Plot_Create_SpecificArea);
            }

            FunctionPV functionSIEX_Copy_Plot_Add_PAC = functionManager.GetFunction("138") as FunctionPV;
            if (functionSIEX_Copy_Plot_Add_PAC != null)
            {
                functions.Add(functionSIEX_Copy_Plot_Add_PAC);
            }

            FunctionPV functionSIEX_Copy_Plot_AddPER = functionManager.GetFunction("275") as FunctionPV;
            if (functionSIEX_Copy_Plot_AddPER != null)
            {
                functions.Add(functionSIEX_Copy_Plot_AddPER);
            }

            // Builds one plot per source islet. Map object ids are recorded the same way as in the
            // islet copy.
            foreach (Islet islet in islets)
            {
                plot = new Plot();
                initPlotParameters = new InitPlotParameters();

                if (!GuidHelper.IsNullOrEmpty(islet.MapObjectId))
                {
                    mapObjectIdsToCopy.Add(islet.MapObjectId);
                    plot.MapObjectId = Guid.NewGuid();
                    mapObjectIdDictionary.Add(islet.MapObjectId, plot.MapObjectId);
                }

                // Having any right on function "183" sets SpecificAreaKind to Forbidden. Rights on
                // "138" and "275" turn on PAC and PER management for the new plot.
                if (functionSIEX_Copy_Plot_Create_SpecificArea != null && functionSIEX_Copy_Plot_Create_SpecificArea.RightType != RightType.None)
                {
                    initPlotParameters.SpecificAreaKind = SpecificAreaKind.Forbidden;
                }

                if (functionSIEX_Copy_Plot_Add_PAC != null && functionSIEX_Copy_Plot_Add_PAC.RightType != RightType.None)
                {
                    initPlotParameters.IsPACManaged = true;
                }

                if (functionSIEX_Copy_Plot_AddPER != null && functionSIEX_Copy_Plot_AddPER.RightType != RightType.None)
                {
                    initPlotParameters.IsPERManaged = true;
                }

                // BMP plots are made when GenerateTrace is set, Main plots otherwise. The same
                // choice is repeated for PlotCrop.PVPlotKindId further down.
                initPlotParameters.PVPlotKind = copyToSettings.GenerateTrace ? PVPlotKinds.BMP : PVPlotKinds.Main;
                initPlotParameters.FarmId = copyToSettings.DestinationFarmId;
                initPlotParameters.HarvestYear = harvestYear.YearId;

                BusinessResult unitBusinessResult;
                // The eligible surface unit is loaded for each islet, and its result is merged
                // into the shared one. The unit's id becomes the surface unit of the plot.
                Unit unit = LoadUnitService.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Eligible, null, out unitBusinessResult);
                businessResult.Merge(unitBusinessResult);
                initPlotParameters.SurfaceUnitId = unit.Id;
                // SIEX management is turned on only when the solution country code is FR.
                initPlotParameters.IsSIEXManaged = FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.FR.ToString();

                // Defaults are applied before the fields below are set, so every assignment that
                // follows overrides what InitializeDefaultValues put there.
                plotRule.InitializeDefaultValues(plot, initPlotParameters);

                plot.Id = Guid.NewGuid();

                if (plot.PlotDescription == null)
                {
                    plot.PlotDescription = new PlotDescription();
                }

                plot.PlotDescription.FarmId = copyToSettings.DestinationFarmId;
                Guid newIsletId;
                // A plot whose islet has no entry in the copied-islet map keeps the islet id the
                // defaults gave it.
                if (oldIsletIdNewIsletIdCopied.TryGetValue(islet.Id, out newIsletId))
                {
                    plot.PlotDescription.IsletId = newIsletId;
                }
                plot.PlotDescription.HarvestYearId = copyToSettings.DestinationHarvestYearId;

                // An islet without a city gets one derived from its source map object, using the
                // destination farm. Function "31" decides, through its creation or
                // add-from-referential right, whether GetCityIdForPlot may create the city.
                if (string.IsNullOrEmpty(islet.CityId))
                {
                    // This load has no result argument and no connection. When the map object is
                    // not found, the plot keeps the CityId from the defaults.
                    var mapObject = MapObjectDalService.LoadMapObjects(new List<Guid> { islet.MapObjectId }, copyToSettings.SourceSheetId).FirstOrDefault();
                    if (mapObject != null)
                    {
                        bool hasCityCreateRight = FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "31") ||
                                                  FunctionManagerServerHelper.IsRightTypeAddFromReferential(functionManager, "31");

                        plot.PlotDescription.CityId = new CityPVDalService().GetCityIdForPlot(mapObject, copyToSettings.DestinationFarmId, hasCityCreateRight, businessResult).ToString();

                        if (!businessResult.IsSuccess)
                        {
                            return copyPlotsResult;
                        }
                    }
                }
                else
                {
                    plot.PlotDescription.CityId = islet.CityId;
                }

                if (plot.PlotSurfaces == null)
                {
                    plot.PlotSurfaces = new PlotSurfaces();
                }
                // Converts the islet's plan surface into the plot surface unit. A conversion
                // failure stops the copy.
                plot.PlotSurfaces.PlanSurface = PlotDalService.ConvertIsletSurfaceToPlotSurface(islet.PlanSurface, null, businessResult);
                if (!businessResult.IsSuccess)
                {
                    return copyPlotsResult;
                }
                // A positive plan surface becomes the plot surface. For example, a converted value
                // of 3.5 gives Surface 3.5.
                if (plot.PlotSurfaces.PlanSurface.HasValue && plot.PlotSurfaces.PlanSurface > 0)
                {
                    plot.PlotSurfaces.Surface = plot.PlotSurfaces.PlanSurface.Value;
                }
                else
                {
                    // When the plan surface is missing, zero or negative, Surface is set to 99.99.
                    plot.PlotSurfaces.Surface = 99.99m;
                }

                plot.PlotDescription.ImageId = plotMainImageId;
                plot.PlotDescription.Comment = islet.Comment;

                if (plot.PlotCrop == null)
                {
                    plot.PlotCrop = new PlotCrop();
                }
                plot.PlotCrop.MainPlotId = plot.Id;

                if (copyToSettings.GenerateTrace)
                {
                    plot.PlotCrop.PVPlotKindId = (int)PVPlotKinds.BMP;
                }
                else
                {
                    plot.PlotCrop.PVPlotKindId = (int)PVPlotKinds.Main;
                }

                // One SPE spreading surface per SPE kind, with Order counting up from 1 and the
                // full plot surface each. For example, two kinds and a surface of 3.5 give orders
                // 1 and 2, each with 3.5.
                plot.PlotSurfaces.PlotSPESpreadingSurfaces = new SPESpreadingSurfaceCollection();

                indiceSPE = 1;
                foreach (SPEKind speKind in speKinds)
                {
                    plotSPESpreadingSurface = new PlotSPESpreadingSurface();
                    plotSPESpreadingSurface.SPEKindName = speKind.Name;
                    plotSPESpreadingSurface.Order = indiceSPE;
                    plotSPESpreadingSurface.SpreadingSurface = plot.PlotSurfaces.Surface;
                    plot.PlotSurfaces.PlotSPESpreadingSurfaces.Add(plotSPESpreadingSurface);
                    indiceSPE++;
                }

                // ZNT surfaces copy their order and name from the kind instead of counting, and
                // also use the full plot surface.
                plot.PlotSurfaces.PlotZNTSpreadingSurfaces = new PlotZNTSpreadingSurfaceCollection();

                foreach (ZNTKind zNTKind in zNTKinds)
                {
                    plotZNTSpreadingSurface = new PlotZNTSpreadingSurface();
                    plotZNTSpreadingSurface.ZNTKindId = zNTKind.Id;
                    plotZNTSpreadingSurface.Order = zNTKind.Order;
                    plotZNTSpreadingSurface.Name = zNTKind.Name;
                    plotZNTSpreadingSurface.SpreadingSurface = plot.PlotSurfaces.Surface;
                    plot.PlotSurfaces.PlotZNTSpreadingSurfaces.Add(plotZNTSpreadingSurface);
                }

                // Yield history starts empty, and destination, objective yield and yield unit are
                // cleared, so nothing about the crop is carried over.
                plot.PlotCrop.YieldHistory = new PlotYieldHistory();

                plot.PlotCrop.CropDestinationId = null;
                plot.PlotCrop.ObjectiveYield = null;
                plot.PlotCrop.YieldUnitId = null;
                
                // Every plot gets its own new support id.
                plot.PlotDescription.SupportId = Guid.NewGuid();

                // Date renseignée
                PlotRule.InitializeEstimatedDates(plot.PlotCrop, harvestYear.YearId, FunctionManagerServerHelper.GetSolutionCountryCode());

                // Plots built earlier in this loop exist only in plotCollection, not in storage,
                // so the code returned here is compared against them below.
                string newCode = PlotDalService.GetNewPlotCode(plot, null, businessResult);

                if (businessResult.HasViolations())
                {
                    return copyPlotsResult;
                }

                // A unique code is stored on the plot, and a copy with '#' and '$' removed is kept
                // as the last numeric code. On a clash, that last code is increased by one. For
                // example, if GetNewPlotCode returns 12 for two plots in a row, the first keeps 12
                // and the second gets 13.
                if (plotCollection.FirstOrDefault(f => f.PlotDescription.EDICode == newCode) == null)
                {
                    plot.PlotDescription.EDICode = newCode;
                    ediCode = newCode;
                    ediCode = ediCode.Replace("#", "");
                    ediCode = ediCode.Replace("$", "");
                }
                else
                {
                    // When no code has been stored yet, the clashing plot keeps the EDICode it
                    // already had. Convert.ToInt32 throws FormatException if the stripped code is
                    // not numeric.
                    if (!string.IsNullOrEmpty(ediCode))
                    {
                        ediCode = (Convert.ToInt32(ediCode, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
                        plot.PlotDescription.EDICode = ediCode;
                    }
                }

                // NameGenerated is raised only for unnamed islets in a non-trace copy, which is
                // the only case where a name is made up.
                if (string.IsNullOrEmpty(islet.Name) && !copyToSettings.GenerateTrace)
                {
                    copyPlotsResult.NameGenerated = true;
                }

                if (!copyToSettings.GenerateTrace)
                {
                    // An unnamed islet gives a name built from the localized field label, a space
                    // and the plot's EDICode. For example, an EDICode of 13 gives the label
                    // followed by " 13". Trace copies keep an empty name.
                    plot.PlotDescription.Name = !string.IsNullOrEmpty(islet.Name) ? islet.Name : (Lanlavik.ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Field") + " " + plot.PlotDescription.EDICode);
                }
                else
                {
                    plot.PlotDescription.Name = !string.IsNullOrEmpty(islet.Name) ? islet.Name : string.Empty;
                }

                // Each plot is checked against the collected functions. The first plot that fails
                // ends the copy, before any plot is added.
                businessResult.Merge(plotRule.CheckPlot(plot, functions));

                if (businessResult.IsSuccess)
                {
                    plotCollection.Add(plot);
                }
                else
                {
                    return copyPlotsResult;
                }
            }

            // PAC numbers are generated for the whole collection at once, after all plots pass
            // their checks.
            PlotRuleService.GeneratePACNumber(plotCollection, null, businessResult, false);

            List<PVMapObject> mapObjects = new List<PVMapObject>();
            if (mapObjectIdsToCopy.Any())
            {
                mapObjects = MapObjectDalService.LoadMapObjects(mapObjectIdsToCopy, copyToSettings.SourceSheetId, businessResult);
                if (!businessResult.IsSuccess)
                {
                    return copyPlotsResult;
                }

                // As in the islet copy, the source geometry is re-keyed from old to new map object
                // ids before the plots are added.
                mapObjects.ForEach(mapObject => mapObject.Id = mapObjectIdDictionary[mapObject.Id]);
            }

            // All plots and their map objects are added on the destination sheet in one call,
            // without unit conversion.
            PlotDalService.AddPlots(plotCollection, mapObjects, copyToSettings.DestinationSheetId, UnitConversionMode.None, null, businessResult, true);

            if (!businessResult.IsSuccess)
            {
                return copyPlotsResult;
            }

            // The id lists follow the order of the plots in plotCollection.
            copyPlotsResult.CopiedMapObjectIds = plotCollection.Select(item => item.MapObjectId).ToList();
            copyPlotsResult.CopiedIds = plotCollection.Select(item => item.Id).ToList();

            return copyPlotsResult;
        }

        /// <summary>
        /// Copie des îlots dans la carte des objets secondaires
        /// </summary>
        /// <param name="isletIds">liste des îlots à copier</param>
        /// <param name="copyToSettings">paramétrage de la copie</param>
        /// <param name="businessResult">résultat métier</param>
        /// <returns>liste des ids d'objets secondaires copiés et résultat de la copie</returns>
        public CopyToResult CopyIsletsToSecondaryObjects(HashSet<Guid> isletIds, CopyToSettings copyToSettings, out BusinessResult businessResult)
        {
            // Copies islets into secondary objects. Each new object takes its name and comment
            // from the islet and reuses the islet's loaded geometry, which gets a new id, the
            // destination business kind and the destination sheet.
            businessResult = new BusinessResult();
            CopyToResult copySecondaryObjectsResult = new CopyToResult();
            copySecondaryObjectsResult.NameGenerated = false;

            var islets = LoadIsletsToCopy(isletIds, businessResult);

            if (!businessResult.IsSuccess || islets == null || islets.Count == 0)
            {
                return copySecondaryObjectsResult;
            }

            // Map objects are requested for every islet, using whatever MapObjectId each one has.
            List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects(islets.Select(item => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, businessResult);
            if (!businessResult.IsSuccess)
            {
                return copySecondaryObjectsResult;
            }

            // Keyed by id for the per-islet lookup. ToDictionary throws ArgumentException if two
            // loaded map objects share an id.
            Dictionary<Guid, PVMapObject> mapObjectsById = mapObjects.ToDictionary(item => item.Id);
            // An empty destination farm group means a farm-level link. Otherwise the objects are
            // linked to the farm group, and only then is FarmGroupId set on them.
            RightLinkLevel linkLevel = GuidHelper.IsNullOrEmpty(copyToSettings.DestinationFarmGroupId) ? RightLinkLevel.Farm : RightLinkLevel.FarmGroup;

            List<SecondaryObjectMapObject> secondaryObjectMapObjects = new List<SecondaryObjectMapObject>();
            foreach (Islet islet in islets)
            {
                SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject();
                secondaryObjectMapObject.SecondaryObject = new SecondaryObject();
                secondaryObjectMapObject.SecondaryObject.Id = Guid.NewGuid();
                secondaryObjectMapObject.SecondaryObject.Name = islet.Name;
                secondaryObjectMapObject.SecondaryObject.Comment = islet.Comment;
                secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                secondaryObjectMapObject.SecondaryObject.FarmGroupId = linkLevel == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : (Guid?)null;
                secondaryObjectMapObject.SecondaryObject.MapObjectId = Guid.NewGuid();

                // Each islet's map object must have been loaded, or the indexer throws
                // KeyNotFoundException. The loaded object is then changed in place to become the
                // new one.
                secondaryObjectMapObject.MapObject = mapObjectsById[islet.MapObjectId];
                secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
                secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;

                secondaryObjectMapObjects.Add(secondaryObjectMapObject);
            }

            // All secondary objects are added in one call. The DAL reports into the shared result
            // through its Br property.
            new SecondaryObjectDalService
            {
                Br = businessResult,
            }.Add(secondaryObjectMapObjects, linkLevel);

            if (!businessResult.IsSuccess)
            {
                return copySecondaryObjectsResult;
            }

            // Both id lists are read from the new secondary objects, in the order of the source
            // islets.
            copySecondaryObjectsResult.CopiedMapObjectIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.MapObjectId).ToList();
            copySecondaryObjectsResult.CopiedIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.Id).ToList();

            return copySecondaryObjectsResult;
        }

        /// <summary>
        /// Copie des îlots dans la carte des unités d'epandage
        /// </summary>
        /// <param name="isletIds">liste des îlots à copier</param>
        /// <param name="copyToSettings">paramétrage de la copie</param>
        /// <returns>liste des id copiés, résultat de la copie</returns>        
        public Lanlavik.Data.BusinessResult<CopyToResult> CopyIsletsToSpreadingUnits(HashSet<Guid> isletIds, CopyToSettings copyToSettings)
        {
            // Copies islets into spreading units and returns a typed result instead of using an
            // out parameter. Source load failures are merged into it.
            var result = new BusinessResult<CopyToResult>();
            result.Value = new CopyToResult();

            BusinessResult businessResult = new BusinessResult();
            var islets = LoadIsletsToCopy(isletIds, businessResult);

            result.Merge(businessResult);

            if (!result.IsSuccess || islets == null || islets.Count == 0)
            {
                return result;
            }

            bool isSpreadingUnitNameGenerated = false;
            // The copier builds the spreading units and their map objects in memory and sets the
            // flag when it had to make up a name. Nothing is written until the session below.
            BusinessResult<List<SpreadingUnitMapObject>> tryInitSpreadingUnits = SpreadingUnitCopier.InitializeSpreadingUnitsFromIslets(islets, copyToSettings, ref isSpreadingUnitNameGenerated);
            result.Merge(tryInitSpreadingUnits);

            if (!result.IsSuccess)
            {
                return result;
            }

            result.Value.NameGenerated = isSpreadingUnitNameGenerated;

            // Only the insert runs inside a data access session, with its own result that is
            // merged into the returned one.
            BusinessResult businessResultAdd = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(businessResultAdd))
            {
                new SpreadingUnitDalService
                {
                    Connect = session.Connection as Connect,
                    Br = businessResultAdd,
                }.Add(tryInitSpreadingUnits.Value);

                // The copied ids are filled, and the session completed, only when the merged
                // result is successful. A failed insert returns empty id lists.
                result.Merge(businessResultAdd);
                if (result.IsSuccess)
                {
                    result.Value.CopiedMapObjectIds = tryInitSpreadingUnits.Value.Select(item => item.MapObject.Id).ToList();
                    result.Value.CopiedIds = tryInitSpreadingUnits.Value.Select(item => item.SpreadingUnit.Id).ToList();
                    session.Complete();
                }
            }

            return result;
        }
        #endregion

        #region Merge

        /// <summary>
        /// Merge islets
        /// </summary>
        /// <param name="mergeIsletIds">list of islet id to merge</param>
        /// <param name="newIslet">new islet</param>
        /// <param name="mapObject">new map object or null</param>
        /// <returns>islet merging result</returns>
        public BusinessResult MergeIslets(List<Guid> mergeIsletIds, Islet newIslet, PVMapObject mapObject)
        {
            // Replaces several islets with one new islet inside a new transaction scope. It reads
            // which plots point at the old islets, deletes them, checks and adds the new islet,
            // and then points those plots at it. Any violation returns before Complete is called,
            // so disposing the scope rolls all of these steps back.
            ParameterHelper.CheckNullParameter(mergeIsletIds, "mergeIsletIds");
            ParameterHelper.CheckNullParameter(newIslet, "newIslet");

            BusinessResult businessResult = new BusinessResult();
            IsletDalService dalService = new IsletDalService();
            // The delete uses the Needs info level, the same as DeleteIslets.
            IsletFilter isletFilter = new IsletFilter
            {
                FilterInfoLevels = FilterInfoLevels.Needs,
            };

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // The linked plot ids must be read before the delete, while the plots can
                    // still be found through the islets being merged.
                    List<Guid> linkedPlotIds = PlotDalService.GetPlotIds(new HashSet<Guid>(mergeIsletIds), connect, businessResult);

                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    businessResult.Merge(dalService.DeleteIslets(mergeIsletIds, isletFilter, connect));

                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    // The rights are read and the new islet is checked on the same connection,
                    // after the old islets are gone.
                    FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);
                    new IsletRuleService().CheckIslets(new List<Islet> { newIslet }, functionManager, businessResult, connect);

                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    // A null map object is still passed inside the list, and the sheet id then
                    // falls back to Guid.Empty.
                    businessResult.Merge(dalService.AddIslets(new List<Islet> { newIslet }, new List<PVMapObject> { mapObject }, mapObject == null ? Guid.Empty : mapObject.SheetId, connect));

                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    if (linkedPlotIds.Any())
                    {
                        // Only plots found before the delete are re-linked, and only when there is
                        // at least one.
                        PlotDalService.ReplaceIsletId(linkedPlotIds, newIslet.Id, connect, businessResult);
                    }
                }

                // Complete is called after the connection is disposed. Without it, the scope rolls
                // back every write done through that connection.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region Comparaison prévisionnelle

        /// <summary>
        /// Load alrarix comparison
        /// </summary>
        /// <returns>List of islet type of error</returns>
        public BusinessResult<List<ALRARIXComparison>> GetAlrarixComparisons()
        {
            // Loads the ALRARIX comparison kinds in one session, which is completed only on
            // success.
            BusinessResult<List<ALRARIXComparison>> br = new BusinessResult<List<ALRARIXComparison>>();
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(br))
            {
                br.Value = ALRARIXComparisonKindAspectDalService.LoadAlrarixComparison(session.Connection as Connect, br);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion

        #region MAJ v2 ALRARIX

        /// <summary>
        /// Update islets from ALRARIX islets
        /// </summary>
        /// <param name="alraRixIsletIds">RPGs islet ids</param>
        /// <returns>BusinessResult with nb updated islets,  the same value in cursor unit and new aspect list</returns>
        public BusinessResult<IsletFromALRARIXIsletResult> UpdateIsletFromALRARIXIslet(List<Guid> alraRixIsletIds)
        {
            // Opens a plain connection, with no session or transaction scope here. The updater
            // writes its counts and any violations into the typed result through its
            // BusinessResult property.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(alraRixIsletIds, "alraRixIsletIds");

            BusinessResult<IsletFromALRARIXIsletResult> businessResult = new BusinessResult<IsletFromALRARIXIsletResult>();
            using (Connect connect = new Connect())
            {
                connect.Open();

                new ALRARIXIsletDalUpdater()
                {
                    Connect = connect,
                    BusinessResult = businessResult,
                }.ExecuteUpdate(alraRixIsletIds);
            }

            return businessResult;
        }
        #endregion

        #region Assolement Conventionné

        /// <summary>
        /// Generates islets according origin parameters
        /// </summary>
        /// <param name="farmIds">list of farm ids</param>
        /// <param name="farmGroupIds">list of farm group ids</param>
        /// <param name="plotSourceHarvestYearId">plot source harvest year id</param>
        /// <param name="destinationHarvestYearId">destination source harvest year id</param>
        /// <returns>BusinessResult dictionary with plot id as key and islet id as data</returns>
        public BusinessResult<Dictionary<Guid, Guid>> GenerateIslets
            (List<Guid> farmIds, List<Guid> farmGroupIds, Guid plotSourceHarvestYearId, Guid destinationHarvestYearId)
        {
            // Value starts as an empty dictionary and is then replaced by whatever DuplicateIslets
            // returns.
            BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>();
            businessResult.Value = new Dictionary<Guid, Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(businessResult))
            {
                // The rights are read on the session connection, and DuplicateIslets receives them
                // to decide how the duplicated islets are created.
                FunctionManager functionsManager = ComputeRightDalService.GetFunctions(session.Connection as Connect, businessResult);
                businessResult.Value = new IsletDalService
                {
                    Connect = session.Connection as Connect,
                    Br = businessResult,
                }.DuplicateIslets(farmIds, farmGroupIds, plotSourceHarvestYearId, destinationHarvestYearId, functionsManager);

                // The session is completed only when the rights load and the duplication both
                // succeeded.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion

        #region Plot PAC reference copy

        /// <summary>
        /// Create missing PAC references on plots
        /// </summary>
        /// <param name="filter">Plots filter</param>
        /// <returns>List of plot ids with reference already existing for the year</returns>
        public BusinessResult<List<Guid>> CopyPacRefNumber(IsletFilter filter)
        {
            // Runs the copy of PAC reference numbers in one session. The returned list holds the
            // plots whose reference already existed for the year.
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(businessResult))
            {
                IsletDalService isletDalService = new IsletDalService
                {
                    Connect = session.Connection as Connect,
                    Br = businessResult,
                };
                // Sets RespectThreshold to false on the filter the caller passed in, so the copy
                // is not limited by the threshold. The caller's filter keeps this change after the
                // call.
                filter.RespectThreshold = false;
                businessResult.Value = isletDalService.CopyPacRefNumber(filter);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion
        #endregion

    }
}
