/*
 * Imports farms and the farm-group rights held on company labors, and supplies import parameters
 * and the map's spatial reference identifier. LoadImportParameter returns import parameters,
 * reloading the parameters and their settings only when their flags ask for it. ImportFarms
 * handles each added or updated farm on its own: it puts the farm in a one-item collection, checks
 * it into a BusinessResult of its own, fills region and post-office city from city lookups, saves
 * it, merges the result into the caller's result and counts the successes. An update that fails
 * because the farm does not exist falls back to an add. ImportFarmGroupRights checks and then
 * saves the rights of each labor, and LoadSettingsSrsId reads the spatial reference identifier
 * inside a transaction scope of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.List.City;
using Lanlavik.Rights;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System.Transactions;
using System.Data.Common;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// This class handles methods relative to import service.
    /// </summary>
    public partial class ImportService : ServiceBase, IImportService
    {
        private List<Guid> _deletedParentPlot;
        private Dictionary<Guid, Guid> _dicIdCity;
        private Dictionary<Guid, Guid> _dicFarmIdCityId;
        private List<Guid> _citiesAlreadyCreated;
        private Dictionary<Guid, int> _dicHarvestYear;
        private Dictionary<Guid, AttachmentKind> _dicCropAttachmentKind;

        /// <summary>
        /// Loads the solution's functions first, because the parameter load needs them. The
        /// caller's object is returned unchanged unless NeedToLoadImportParameters is set, in which
        /// case it is replaced by the one loaded from id and ieFilter. Settings are then loaded
        /// when they are missing or flagged for reload.
        /// </summary>
        public ImportParameters LoadImportParameter(Guid id, IEFilter ieFilter, ImportParameters importParameters, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            //Loads solution's functions
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);

            if (importParameters.NeedToLoadImportParameters)
            {
                // The loaded object replaces the caller's instance, so the settings check below
                // and the returned value both refer to it.
                importParameters = new IEDalService().LoadImportParameter(id, ieFilter, false, functionManager).Value;
            }

            if (importParameters.IESettings == null || importParameters.IESettings.IsIESettingsLoadNeeded)
            {
                // If loading the functions produced violations, the settings load is skipped and
                // IESettings can stay null on the returned object.
                if (!businessResult.HasViolations())
                {
                    IESettingsDalService settingsService = new IESettingsDalService();
                    BusinessResult settingBusinessResult;
                    // Settings are fetched by the Id of the current parameters; the "as" cast
                    // leaves IESettings null if the loaded settings are of another type.
                    importParameters.IESettings = settingsService.LoadSettings(PVContextLevel.Full, importParameters.Id, null, out settingBusinessResult) as IESettings;
                    businessResult.Merge(settingBusinessResult);
                }
            }

            return importParameters;
        }

        #region Import Farm

        /// <summary>
        /// Adds the farms in addedFarms and then updates those in updatedFarms, one farm at a time,
        /// so that one farm's errors never block the next. reallyImported counts successful adds,
        /// including adds made as a fallback for updates whose farm does not exist. reallyUpdated
        /// counts successful updates. Every per-farm violation ends up merged into businessResult.
        /// The city cache addressCity is shared by both loops.
        /// </summary>
        public void ImportFarms(List<Farm> addedFarms, List<Farm> updatedFarms, out int reallyImported, out int reallyUpdated, out BusinessResult businessResult, DefaultFilterSettings defaultFilterSettings)
        {
            businessResult = new BusinessResult();
            FarmDalService PlotService = new FarmDalService();
            FarmCollection farms;
            BusinessResult singleBusinessResult;
            BusinessResult singleBusinessResult2;
            FormatRule formatService = new FormatRule();
            FarmRule farmRuleService = new FarmRule();
            FarmRuleService farmRuleServices = new FarmRuleService();

            // The function set feeds the PAC identification check, the farm checks and the
            // consent-right lookup below.
            FunctionManager functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(null, businessResult, false);

            // Récupère la ville pour modifier la région de la commune du siège
            CityPV addressCity = null;
            // Counters start at zero, so null or empty lists return zero for both.
            reallyImported = 0;
            reallyUpdated = 0;


            if (addedFarms != null && addedFarms.Count > 0)
            {

                foreach (Farm farm in addedFarms)
                {
                    // validation du format du siret
                    singleBusinessResult = new BusinessResult();
                    // Each farm gets a fresh result, so format and PAC errors belong only to this
                    // farm.
                    formatService.CheckIdentificationFormat(farm.ThirdDescription.NationalIdentification, farm.ThirdDescription.PostalAddress.CountryCodeISO, singleBusinessResult);
                    // validation du Pacage
                    singleBusinessResult.Merge(CheckFarmPacage(farm, functionManager));
                    if (!singleBusinessResult.HasViolations())
                    {
                        // comme cela se passe en V1, on a un pb à vérifier les tests d'unicité
                        // on bidouille donc en créant une liste d'un seule farm pour l'appel à l'add multiple
                        farms = new FarmCollection();
                        farms.Add(farm);
                        // This branch runs only when the format and PAC checks found no
                        // violations, so the result is restarted clean for the rule checks.
                        singleBusinessResult = new BusinessResult();

                        // vérification des champs obligatoires de la farm
                        farmRuleService.CheckRequiredFields(farm, false, FunctionManagerServerHelper.GetSolutionCustomerKind(), singleBusinessResult);

                        // vérification des infos de la ferme
                        farmRuleServices.CheckFarms(farms, (FarmInfoLevels.FarmGroupInformations | FarmInfoLevels.CompanyInfo | FarmInfoLevels.CustomeCode), functionManager, singleBusinessResult);

                        // Mobile and OAD groups get their customer id from the default filter
                        // settings, and other kinds keep their own. This runs whatever the checks
                        // above found.
                        if (farm.Description.FarmGroupOrganismClientKind == OrganismClientKinds.Mobile)
                        {
                            farm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyCustomerId;
                        }
                        else if (farm.Description.FarmGroupOrganismClientKind == OrganismClientKinds.OAD)
                        {
                            farm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyOADCustomerId;
                        }

                        string farmGroupName;
                        // Le groupe est déjà utilisé par un autre Tiers
                        if (!FarmRuleService.FarmIsOnlyInFarmGroup(farm.Description.FarmGroupId, farm.Id, out farmGroupName).Value)
                        {
                            // When other thirds share the group, the name returned by
                            // FarmIsOnlyInFarmGroup is kept as the group name.
                            farm.Description.FarmGroupName = farmGroupName;
                        }

                        if (!singleBusinessResult.HasViolations())
                        {
                            // Récupère la ville pour modifier la région de la commune du siège
                            if (addressCity != null && addressCity.Id.ToString() == farm.ThirdDescription.PostalAddress.CityId)
                            {
                                // addressCity holds the last city loaded, so consecutive farms
                                // with the same CityId reuse it. For example, farms A and B in
                                // city X, then C in city Y, cost one load for X, reused for B, and
                                // one load for Y.
                                farm.ThirdDescription.PostalAddress.RegionCode = addressCity.RegionLevel2LocationCode;
                                farm.ThirdDescription.PostalAddress.Region = addressCity.RegionLevel2LocationName;
                            }
                            else
                            {
                                // Looks the city up by id only, from local data rather than the
                                // referential, with no threshold. CityId must hold a GUID string
                                // for the Guid constructor to accept it.
                                BusinessResult cityBusinessResult = new BusinessResult();
                                CityPVFilter cityFilter = new CityPVFilter();
                                cityFilter.LoadFromReferential = false;
                                cityFilter.RespectThreshold = false;
                                cityFilter.LoadingLevel = LoadingLevel.InformationViewFullMode;
                                cityFilter.Ids = new HashSet<Guid>();
                                cityFilter.Ids.Add(new Guid(farm.ThirdDescription.PostalAddress.CityId));
                                addressCity = Lanlavik.PV.Core.List.City.CityPVDalService.LoadNoSync(cityFilter, null, cityBusinessResult).First();
                                if (!cityBusinessResult.HasViolations())
                                {
                                    // affecte la région à partir de la ville
                                    farm.ThirdDescription.PostalAddress.RegionCode = addressCity.RegionLevel2LocationCode;
                                    farm.ThirdDescription.PostalAddress.Region = addressCity.RegionLevel2LocationName;
                                }
                            }

                            // The post-office city is filled only when a post-office postal code
                            // is present and its city id is empty.
                            if (!string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.PostOfficePostalCode) && string.IsNullOrEmpty(farm.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId))
                            {
                                Lanlavik.PV.Common.Location.CityFilter filter = new Lanlavik.PV.Common.Location.CityFilter();
                                filter.LocationFilter = new Lanlavik.Progiciel.Data.PostalAddress.LocationFilter();
                                filter.DataKinds = Lanlavik.PV.Common.DataKinds.Maps;
                                filter.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Reference;
                                filter.LocationFilter.PostalCode = farm.ThirdDescription.PostalAddress.PostOfficePostalCode;
                                BusinessResult postalCodeBusinessResult;
                                LoadLocationService locationService = new Lanlavik.PV.Core.Location.LoadLocationService();
                                CityPVCollection cities = locationService.LoadCities(filter, out postalCodeBusinessResult);
                                // Ids are set only when exactly one city matches the postal code;
                                // a code shared by three towns leaves both ids empty.
                                if (cities != null && cities.Count == 1)
                                {
                                    farm.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = cities[0].Id.ToString();
                                    farm.ThirdDescription.PostalAddress.PostOfficeCityId = cities[0].Id.ToString();
                                }
                            }

                            // The add writes its violations into the farm's own result, which
                            // decides below whether the farm is counted.
                            PlotService.AddFarms(new FarmFilter(), farms, singleBusinessResult);


                            //6798 - pose du consentement si la droit d'utilisation d'Enquêtes est en écriture
                            Function farmConsentFunction = functionManager.GetFunction("294");
                            // Consent is placed only when that function exists with write rights.
                            if (farmConsentFunction != null && farmConsentFunction.RightType == RightType.Write)
                            {
                                foreach (var item in farms)
                                {

                                    // Consent needs both a group id and a national identification.
                                    // Its result goes straight into businessResult, so a consent
                                    // failure does not stop the farm from being counted as
                                    // imported.
                                    if (item != null && item.Description != null && item.ThirdDescription != null && !GuidHelper.IsNullOrEmpty(item.Description.FarmGroupId) && !string.IsNullOrEmpty(item.ThirdDescription.NationalIdentification))
                                    {
                                        new InputSpecificationService().ManageConsentOnFarm(item.Description.FarmGroupId, item.ThirdDescription.NationalIdentification, item.ThirdDescription.Name, true, businessResult, null);
                                    }
                                }
                            }
                        }


                    }

                    // A farm counts as imported only if no check and no add step raised a
                    // violation.
                    if (!singleBusinessResult.HasViolations())
                    {
                        reallyImported += 1;
                    }

                    if (singleBusinessResult.HasViolations())
                    {
                        BusinessViolationCollection violations = singleBusinessResult.AllViolations();

                        for (int i = 0; i < violations.Count; i++)
                        {
                            // The first resource id picks a message naming the SIRET or the farm
                            // name; violations with other ids keep their original message.
                            switch (violations[i].IdResource[0])
                            {
                                case "Common.Message.NationalIdentificationFormatError":
                                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogSaveSiretNotValid", farm.ThirdDescription.NationalIdentification);
                                    break;
                                case "Core.Third.Farm.Message.NationalIdentificationUnicityError":
                                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogSiretNotUnique", farm.ThirdDescription.NationalIdentification);
                                    break;
                                case "Core.Third.Farm.Message.PACIdentificationConsistencyError":
                                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogPacageNotValid", farm.ThirdDescription.Name);
                                    break;
                                case "Core.Third.Farm.Message.CityCodeRequired":
                                    violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogCityRequired", farm.ThirdDescription.Name);
                                    break;
                            }
                        }
                    }

                    // Merging after the messages are rewritten means the caller sees the
                    // import-specific texts.
                    businessResult.Merge(singleBusinessResult);
                }
            }

            // Updated farms get only the format check, not the PAC or required-field checks that
            // added farms go through.
            if (updatedFarms != null && updatedFarms.Count > 0)
            {
                foreach (Farm farm in updatedFarms)
                {
                    // validation du format du siret 
                    singleBusinessResult2 = new BusinessResult();
                    formatService.CheckIdentificationFormat(farm.ThirdDescription.NationalIdentification, farm.ThirdDescription.PostalAddress.CountryCodeISO, singleBusinessResult2);
                    if (!singleBusinessResult2.HasViolations())
                    {
                        // When the farm is the group's only member, the group is renamed after the
                        // farm's name.
                        if (FarmRuleService.FarmIsOnlyInFarmGroup(farm.Description.FarmGroupId, farm.Id, out string farmName).Value)
                        {
                            farm.Description.FarmGroupName = farm.ThirdDescription.Name;
                        }

                        farms = new FarmCollection();
                        farms.Add(farm);
                        FarmFilter filter = new FarmFilter();
                        // The filter carries the same info levels that CheckFarms validated, and
                        // it is passed to UpdateFarms.
                        filter.FarmInfoLevels = FarmInfoLevels.FarmGroupInformations | FarmInfoLevels.CompanyInfo | FarmInfoLevels.CustomeCode;
                        farmRuleServices.CheckFarms(farms, (FarmInfoLevels.FarmGroupInformations | FarmInfoLevels.CompanyInfo | FarmInfoLevels.CustomeCode), functionManager, singleBusinessResult2);


                        if (farm.Description.FarmGroupOrganismClientKind == OrganismClientKinds.Mobile)
                        {
                            farm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyCustomerId;
                        }
                        else if (farm.Description.FarmGroupOrganismClientKind == OrganismClientKinds.OAD)
                        {
                            farm.Description.FarmGroupCustomerId = defaultFilterSettings.MobileOnlyOADCustomerId;
                        }

                        if (!singleBusinessResult2.HasViolations())
                        {
                            // Récupère la ville pour modifier la région de la commune du siège
                            if (addressCity != null && addressCity.Id.ToString() == farm.ThirdDescription.PostalAddress.CityId)
                            {
                                // Same city cache as the add loop, carried over from the last farm
                                // handled there.
                                farm.ThirdDescription.PostalAddress.RegionCode = addressCity.RegionLevel2LocationCode;
                                farm.ThirdDescription.PostalAddress.Region = addressCity.RegionLevel2LocationName;
                            }
                            else
                            {
                                BusinessResult cityBusinessResult = new BusinessResult();
                                CityPVFilter cityFilter = new CityPVFilter();
                                cityFilter.LoadFromReferential = false;
                                cityFilter.RespectThreshold = false;
                                cityFilter.LoadingLevel = LoadingLevel.InformationViewFullMode;
                                cityFilter.Ids = new HashSet<Guid>();
                                cityFilter.Ids.Add(new Guid(farm.ThirdDescription.PostalAddress.CityId));
                                addressCity = Lanlavik.PV.Core.List.City.CityPVDalService.LoadNoSync(cityFilter, null, cityBusinessResult).First();
                                if (!cityBusinessResult.HasViolations())
                                {
                                    // affecte la région à partir de la ville
                                    farm.ThirdDescription.PostalAddress.RegionCode = addressCity.RegionLevel2LocationCode;
                                    farm.ThirdDescription.PostalAddress.Region = addressCity.RegionLevel2LocationName;
                                }
                            }

                            // UpdateFarms returns its own result, which is merged into the farm's
                            // result before the count check.
                            singleBusinessResult2.Merge(PlotService.UpdateFarms(farms, filter, null));

                            if (!singleBusinessResult2.HasViolations())
                            {
                                reallyUpdated += 1;
                            }
                            else
                            {
                                BusinessViolationCollection violations = singleBusinessResult2.AllErrors();
                                if (violations.Any())
                                {
                                    // The error is recognised by comparing its message with the
                                    // localized "entity does not exist" text. Any match switches
                                    // the farm from update to add.
                                    var entityNotExistViolation = violations.FirstOrDefault(violation => violation.Message == ApplicationResources.Instance.GetString("Common.Message.ErrorEntityNotExist"));
                                    if (entityNotExistViolation != null)
                                    {
                                        // Clearing the not-exist errors keeps them from reaching
                                        // the caller. The add writes to its own result, which is
                                        // merged straight into businessResult, and a successful
                                        // add counts as an import, not an update.
                                        singleBusinessResult2.Clear(BusinessErrorKindsPV.EntityRef.NotExistError);
                                        BusinessResult addBusinessResult = new BusinessResult();
                                        PlotService.AddFarms(new FarmFilter(), farms, addBusinessResult);

                                        if (!addBusinessResult.HasViolations())
                                        {
                                            reallyImported += 1;
                                        }

                                        businessResult.Merge(addBusinessResult);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        // When the format check fails, every violation's message is replaced with
                        // the SIRET-not-valid text for this farm.
                        for (int i = 0; i < singleBusinessResult2.Violations.Count; i++)
                        {
                            singleBusinessResult2.Violations[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogSaveSiretNotValid", farm.ThirdDescription.NationalIdentification);
                        }
                    }
                    // Merged for every updated farm, whether it passed or failed.
                    businessResult.Merge(singleBusinessResult2);
                }
            }
        }

        /// <summary>
        /// Checks the PAC identification of the farm against the solution's managed country.
        /// </summary>
        /// <param name="farm">farm to check</param>
        /// <param name="functionManager">solution's functions</param>
        private static BusinessResult CheckFarmPacage(Farm farm, FunctionManager functionManager)
        {
            BusinessResult businessResult = new BusinessResult();
            // The country id is cast to ManagedCountry, and any error from fetching it lands in
            // the same result as the PAC check.
            ManagedCountry solutionManagedCountryId = (ManagedCountry)FunctionManagerServerHelper.GetSolutionManagedCountryId(functionManager, businessResult);
            businessResult.Merge(FarmRule.CheckPACIdentification(farm.Description, farm.Description.PACIdentification, solutionManagedCountryId));
            return businessResult;
        }

        #endregion

        #region Import FarmGroupRight

        /// <summary>
        /// Imports the farmgroup rights.
        /// </summary>
        /// <param name="updatedCompanyLabors">company labors whose farmgroup rights are imported</param>
        /// <param name="reallyImported">number of imported farmgroup rights</param>
        /// <returns>the result of the import</returns>
        public BusinessResult ImportFarmGroupRights(List<CompanyLabor> updatedCompanyLabors, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            CompanyLaborRuleService farmGroupRightService = new CompanyLaborRuleService();
            reallyImported = 0;

            if (updatedCompanyLabors != null && updatedCompanyLabors.Count > 0)
            {
                CompanyLaborCollection laborCollection;
                BusinessResult singleBusinessResult;
                BusinessResult  localBusinessResult;

                // Each labor is checked alone in a one-item collection, and its check result is
                // merged whether it passed or not.
                foreach (CompanyLabor item in updatedCompanyLabors)
                {
                    // Contrôle l'existance des droit
                    laborCollection = new CompanyLaborCollection();
                    laborCollection.Add(item);
                    localBusinessResult = new BusinessResult();
                    farmGroupRightService.CheckFarmGroupRights(laborCollection, localBusinessResult);
                    businessResult.Merge(localBusinessResult);

                    // Si le droit contrôlé est correct, on l'importe.
                    if (localBusinessResult.IsSuccess == true)
                    {
                        singleBusinessResult = new BusinessResult();
                        CompanyLaborDalService.UpdateCompanyLabors(new CompanyLaborFilter() { FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.FarmGroupRight, CompanyLaborInfoLevels = CompanyLaborInfoLevels.FarmGroupRight }, laborCollection, singleBusinessResult);
                        businessResult.Merge(singleBusinessResult);
                        // Counting is gated on the accumulated businessResult, so once any earlier
                        // labor has added a failure, later successful saves are not counted.
                        if (businessResult.IsSuccess == true)
                        {
                            if (laborCollection[0].FarmGroupRights != null)
                            {
                                // Counts rights, not labors: a labor carrying three farm-group
                                // rights adds 3.
                                reallyImported += laborCollection[0].FarmGroupRights.Count();
                            }
                        }
                    }
                }
            }

            return businessResult;
        }

        #endregion

        public BusinessResult<List<Guid>> CheckFarmGroupsInCompanies(List<Guid> farmGroupIds, List<Guid> companyIds)
        {            
            // Delegates the check entirely to FarmRuleService and returns its result as is.
            return new FarmRuleService().CheckFarmGroupsInCompanies(farmGroupIds, companyIds);
        }

        /// <summary>
        /// Loads the map settings, then reads the SrsId whose row matches the settings' integer
        /// spatial reference id and the current domain. Returns that value, or null with an error
        /// when no value is found or SQL fails.
        /// </summary>
        public string LoadSettingsSrsId(out BusinessResult businessResult) 
        {
            businessResult = new BusinessResult();
            // The result from LoadMap replaces the one just created, so map-loading violations
            // reach the caller.
            MapSettings mapSettingsToDefine = new SettingsService().LoadMap(PVContextLevel.Full, out businessResult);
            string mapSrsId = null;
            // RequiresNew keeps this read out of any ambient transaction. The scope is completed
            // only when a value is found; otherwise it is disposed without completing.
            using (TransactionScope ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();
                    string commandText = @"SELECT SrsId 
                                    FROM PV_System.SpatialReferenceSystem
                                    WHERE Id = @SrsIntId
                                    AND DomainId = @DomainId;";
                    try
                    {
                        using (SqlCommand command = connect.CreateSqlCommand(commandText))
                        {
                            // Requête
                            command.Parameters.Clear();
                            // Both parameters are required because the query filters on the row id
                            // and on the domain.
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SrsIntId", mapSettingsToDefine.MapDomainSettings.SpatialRefSystemId));
                            // ExecuteScalar gives null when no row matches, and the
                            // null-conditional keeps that null; a database NULL converts to an
                            // empty string. Both cases are treated as not found below.
                            mapSrsId = command.ExecuteScalar()?.ToString();
                            if (!string.IsNullOrEmpty(mapSrsId))
                            {
                                ts.Complete();
                            }
                            else
                            {
                                // The missing value is reported as a not-exist error with an empty
                                // message argument.
                                businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, string.Empty);
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // SQL errors are translated into violations on businessResult instead of
                        // being rethrown, and null is returned.
                        SqlDataExceptionHandler<object> sqlDataExceptionHandler = new SqlDataExceptionHandler<object>();
                        sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        return null;
                    }
                }
            }
            return mapSrsId;
        }
    }
}
