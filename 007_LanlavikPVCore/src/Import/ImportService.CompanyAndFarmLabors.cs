/*
 * Persists imported company labors and farm labors, and records the links between imported labels
 * and business ids. Company labors go through updates first and then adds; each one gets its own
 * result, an optional attached-user check and one data-layer call, and counts only if it ends with
 * no violations. Farm labors go through CheckAndSaveFarmLabors, first for the added list and then
 * for the updated list, sharing counters, services and a user rule. Each labor is checked, has its
 * region and post-office city ids filled in, has its dates checked and is then saved, with a
 * failed update retried as an insert. Each Save*Associations method skips entries with no usable
 * business id and sends one key/value pair per entry to IEDalService.SaveAssociation, collecting
 * violations in one result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;
using System.Text;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Import;

#region Lanlavik.PV.Core.Services

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Implement of the service Lanlavik.PV.Core.Import.IImportService
    /// </summary>
    public partial class ImportService : Lanlavik.ServiceModel.ServiceBase, IImportService
    {

        /// <summary>
        /// Imports the company labors.
        /// </summary>
        /// <param name="addedCompanyLabors">The added company labors.</param>
        /// <param name="updatedCompanyLabors">The updated company labors.</param>
        /// <param name="reallyImported">The really imported.</param>
        /// <param name="reallyUpdated">The really updated.</param>
        /// <returns></returns>
        public BusinessResult ImportCompanyLabors(List<CompanyLabor> addedCompanyLabors, List<CompanyLabor> updatedCompanyLabors, out int reallyImported, out int reallyUpdated)
        {
            // result holds the violations of the current labor only, while results gathers every
            // labor's violations for the caller.
            BusinessResult result = null;
            BusinessResult results = new BusinessResult();
            CompanyLaborCollection collOfCompanyLabors;
            // The same filter serves both loops, but the add loop sees an extra flag OR-ed in
            // after the update loop. Moving that line before the update loop would change what
            // updates are given.
            CompanyLaborFilter companyLaborFilter = new CompanyLaborFilter()
            {
                LoadingLevel = Common.LoadingLevel.Full,
                CompanyLaborInfoLevels = CompanyLaborInfoLevels.Simple | CompanyLaborInfoLevels.Contract | CompanyLaborInfoLevels.User
            };

            // Out parameters are set before any early exit. Each counter rises only for a labor
            // whose own result ends clean.
            reallyImported = 0;
            reallyUpdated = 0;

            // Created lazily and at most once, then reused by both the update and the add loops.
            UserRule userRule = null;

            #region modification

            // A null or empty update list skips the whole update phase and leaves reallyUpdated at
            // 0.
            if (updatedCompanyLabors != null && updatedCompanyLabors.Count > 0)
            {
                foreach (CompanyLabor companyLabor in updatedCompanyLabors)
                {
                    // A fresh result per labor keeps one labor's violations from blocking the DAL
                    // call or the count of the labors after it.
                    result = new BusinessResult();
                    //Conversion list<> -> collection
                    collOfCompanyLabors = new CompanyLaborCollection();
                    // The DAL takes a collection, so each labor is wrapped alone and saved in its
                    // own call.
                    collOfCompanyLabors.Add(companyLabor);

                    if (userRule == null)
                    {
                        userRule = new UserRule();
                    }
                    // Only a labor with an attached user gets the required-field check. A labor
                    // without one goes straight to the DAL.
                    if (companyLabor.AttachedUser != null)
                    {
                        userRule.CheckRequiredFields(companyLabor.AttachedUser, Lanlavik.PV.Common.DeploymentMode.isFAH, result);
                    }
                    // A failed user check skips the DAL call, so nothing is written for that
                    // labor.
                    if (!result.HasViolations())
                    {
                        CompanyLaborDalService.UpdateCompanyLabors(companyLaborFilter, collOfCompanyLabors, result);
                    }

                    // Counts only when both the check and the DAL left no violation. For example,
                    // with three updates where the second fails its user check, reallyUpdated ends
                    // at 2 and results holds the second labor's violations.
                    if (!(result.HasViolations()))
                    {
                        reallyUpdated++;
                    }
                    // Every per-labor result is merged, including clean ones, so results carries
                    // all errors and warnings of the batch.
                    results.Merge(result);
                }
            }

            #endregion

            // From here on the filter also carries FarmLaborOnly, which applies only to the add
            // calls below.
            companyLaborFilter.CompanyLaborInfoLevels = companyLaborFilter.CompanyLaborInfoLevels | CompanyLaborInfoLevels.FarmLaborOnly;

            #region ajout

            if (addedCompanyLabors != null && addedCompanyLabors.Count > 0)
            {
                foreach (CompanyLabor companyLabor in addedCompanyLabors)
                {
                    result = new BusinessResult();
                     //Conversion list<> -> collection
                    collOfCompanyLabors = new CompanyLaborCollection();
                    collOfCompanyLabors.Add(companyLabor);

                    if (userRule == null)
                    {
                        userRule = new UserRule();
                    }
                    if (companyLabor.AttachedUser != null)
                    {
                        userRule.CheckRequiredFields(companyLabor.AttachedUser, Lanlavik.PV.Common.DeploymentMode.isFAH, result);
                    }
                    if (!result.HasViolations())
                    {
                        CompanyLaborDalService.AddCompanyLabors(companyLaborFilter, collOfCompanyLabors, result);
                    }

                    if (!(result.HasViolations()))
                    {
                        reallyImported++;
                    }
                    results.Merge(result);
                }
            }

            #endregion

            // Callers need both the counters and the violations in results, since a partly failed
            // batch still returns normally.
            return results;
        }

        /// <summary>
        /// Imports the farm labors.
        /// </summary>
        /// <param name="addedFarmLabors">The added farm labors.</param>
        /// <param name="updatedFarmLabors">The updated farm labors.</param>
        /// <param name="reallyImported">The really imported.</param>
        /// <param name="reallyUpdated">The really updated.</param>
        /// <param name="businessResult">The business result.</param>
        public void ImportFarmLabors(List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> addedFarmLabors, List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> updatedFarmLabors, out int reallyImported, out int reallyUpdated, out BusinessResult businessResult)
        {
            // Created first, so the caller gets an empty result when both lists are null or empty.
            businessResult = new BusinessResult();
            FarmLaborDalService farmLaborDalService = new FarmLaborDalService();
            FarmLaborRuleService farmLaborRuleService = new FarmLaborRuleService();
            // Passed by ref so that both calls below share a single UserRule, created only if some
            // labor needs it.
            UserRule userRule = null;

            reallyImported = 0;
            reallyUpdated = 0;

            if (addedFarmLabors != null && addedFarmLabors.Count > 0)
            {
                // The added list is processed before the updated list. The counters are passed by
                // ref and accumulate across both calls.
                CheckAndSaveFarmLabors(addedFarmLabors, ref reallyImported, ref reallyUpdated, businessResult, farmLaborDalService, farmLaborRuleService, ref userRule, false);
            }
            if (updatedFarmLabors != null && updatedFarmLabors.Count > 0)
            {
                // With isUpdate true, a labor whose update reports that it does not exist is
                // inserted instead and counted in reallyImported, not reallyUpdated.
                CheckAndSaveFarmLabors(updatedFarmLabors, ref reallyImported, ref reallyUpdated, businessResult, farmLaborDalService, farmLaborRuleService, ref userRule, true);
            }
        }

        /// <summary>
        /// Validates, enriches and saves the labors one at a time and merges each labor's result
        /// into businessResult. Only labors with no violations reach the DAL, and the counters rise
        /// per successful save.
        /// </summary>
        private static void CheckAndSaveFarmLabors(List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> farmLaborsToImport, ref int reallyImported, ref int reallyUpdated, BusinessResult businessResult, FarmLaborDalService farmLaborDalService, FarmLaborRuleService farmLaborRuleService, ref UserRule userRule, bool isUpdate)
        {
            BusinessResult result;
            FarmLaborCollection collOfFarmLabors;

            // Caches the last city loaded for region fill-in, so consecutive labors with the same
            // CityId cause one load. The cache lives only for this call, so the added and updated
            // lists don't share it.
            CityPV cityCachePV = null;
            Lanlavik.PV.Core.Third.FarmLabor.FarmLaborRule farmLaborRule = new Lanlavik.PV.Core.Third.FarmLabor.FarmLaborRule();

            foreach (Lanlavik.PV.Common.Third.FarmLabor.FarmLabor farmLabor in farmLaborsToImport)
            {
                // A new result per labor. All checks, the save and the message rewrites below work
                // on it.
                result = new BusinessResult();

                // The rule service check runs only if the required fields pass. Enrichment, date
                // and user checks run only if both pass.
                farmLaborRule.CheckRequiredFields(farmLabor, Lanlavik.PV.Common.Right.FarmGroupResourceKind.FarmGroupResourceSynchExternalThird, result);
                if (!result.HasViolations())
                {
                    farmLaborRuleService.CheckFarmLabors(new FarmLaborCollection { farmLabor }, result);
                    if (!result.HasViolations())
                    {
                        //On complete la région à partir du code postal
                        if (!String.IsNullOrEmpty(farmLabor.ThirdDescription.PostalAddress.CityId) && (String.IsNullOrEmpty(farmLabor.ThirdDescription.PostalAddress.RegionCode)))
                        {
                            // Starts true, so on a cache hit the cached city is used without a
                            // load.
                            bool cityFound = true;
                            // The cache key compares Guid.ToString(), which is lowercase with
                            // hyphens. A CityId written in another case or format misses the cache
                            // and the city is just loaded again.
                            if (cityCachePV == null || cityCachePV.Id.ToString() != farmLabor.ThirdDescription.PostalAddress.CityId)
                            {
                                CityPVFilter cityPVFilter = new CityPVFilter();
                                cityPVFilter.LoadFromReferential = false;
                                cityPVFilter.LoadingLevel = Common.LoadingLevel.Full;
                                cityPVFilter.RespectThreshold = false;
                                cityPVFilter.Ids = new HashSet<Guid>();
                                // new Guid(string) throws when CityId is not a valid Guid, and
                                // nothing here catches it.
                                cityPVFilter.Ids.Add(new Guid(farmLabor.ThirdDescription.PostalAddress.CityId));
                                // Load violations go into this labor's result, so they later block
                                // its save. A miss leaves cityCachePV null, so the next labor
                                // loads again.
                                cityCachePV = CityPVDalService.LoadNoSync(cityPVFilter, null, result).FirstOrDefault();
                                // The region is copied only when the load reported no violation
                                // and returned a city.
                                cityFound = !result.HasViolations() && cityCachePV != null;
                            }
                            if (cityFound)
                            {
                                // The region code and name both come from the city's level-2
                                // region.
                                farmLabor.ThirdDescription.PostalAddress.RegionCode = cityCachePV.RegionLevel2LocationCode;
                                farmLabor.ThirdDescription.PostalAddress.Region = cityCachePV.RegionLevel2LocationName;
                            }
                        }

                        //On complete les ids à partir du code postal
                        if (!String.IsNullOrEmpty(farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCode) && (String.IsNullOrEmpty(farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId)))
                        {
                            // Runs only when a post-office postal code is given and its city id is
                            // still empty.
                            CityFilter cityFilter = new CityFilter();
                            cityFilter.LocationFilter = new LocationFilter();
                            cityFilter.DataKinds = DataKinds.Core;
                            cityFilter.LoadingLevel = Common.LoadingLevel.Threshold;
                            cityFilter.LocationFilter.PostalCode = farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCode;
                            LoadLocationService loadLocationService = new LoadLocationService();
                            // loadCitiesResult is never merged into result, so a failed lookup
                            // does not block the save. It only leaves the ids empty.
                            CityPVCollection cities = loadLocationService.LoadCities(cityFilter, out BusinessResult loadCitiesResult);
                            // Only an unambiguous postal code is used. If two cities share the
                            // code, or none is found, both ids stay as they were.
                            if ((cities != null) && (cities.Count == 1))
                            {
                                // Both post-office id fields get the same city id.
                                farmLabor.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = cities[0].Id.ToString();
                                farmLabor.ThirdDescription.PostalAddress.PostOfficeCityId = cities[0].Id.ToString();
                            }
                        }

                        // With no EndingDate there is no date check. An EndingDate without a
                        // StartingDate is an error, and so is a StartingDate later than the
                        // EndingDate, even by one day.
                        if (farmLabor.Description.EndingDate != null)
                        {
                            if (farmLabor.Description.StartingDate != null)
                            {
                                if (farmLabor.Description.StartingDate > farmLabor.Description.EndingDate)
                                {
                                    // The message starts with the first name, a space, the name
                                    // and six spaces, then the localized text. The later rewrites
                                    // use the same layout.
                                    result.AddError(BusinessErrorKindsPV.EntityRef.SavingError, farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name + "      " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogErrorFarmLaborDate"));
                                }
                            }
                            else
                            {
                                result.AddError(BusinessErrorKindsPV.EntityRef.SavingError, farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name + "      " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogErrorFarmLaborDateEnter"));
                            }
                        }
                        if (farmLabor.AttachedUser != null)
                        {
                            // The user check is skipped when a date error is already recorded, so
                            // only the first kind of failure is reported for that user.
                            if (!result.HasViolations())
                            {
                                if (userRule == null)
                                {
                                    userRule = new UserRule();
                                }
                                userRule.CheckRequiredFields(farmLabor.AttachedUser, Lanlavik.PV.Common.DeploymentMode.isFAH, result);
                            }
                        }
                    }
                }
                // Saves only labors whose result is still clean after every check above.
                if (!result.HasViolations())
                {
                    collOfFarmLabors = new FarmLaborCollection();
                    collOfFarmLabors.Add(farmLabor);

                    // result is replaced by an empty one. This branch is reached only with no
                    // violations, so nothing is dropped.
                    result = new BusinessResult();
                    if (!result.HasViolations())
                    {
                        // No loading level is set here, unlike the company labor filter.
                        FarmLaborFilter farmLaborFilter = new FarmLaborFilter
                        {
                            FarmLaborInfoLevels = FarmLaborInfoLevels.Simple | FarmLaborInfoLevels.Contract | FarmLaborInfoLevels.User
                        };

                        if (isUpdate)
                        {
                            // UpdateFarmLabors returns its own result, which is merged into the
                            // labor's result.
                            result.Merge(farmLaborDalService.UpdateFarmLabors(farmLaborFilter, collOfFarmLabors));
                            if (!result.HasViolations())
                            {
                                reallyUpdated++;
                            }
                            else
                            {
                                // A missing entity is spotted by comparing each error message with
                                // the localized ErrorEntityNotExist text, so the match depends on
                                // the current resource strings.
                                BusinessViolationCollection errors = result.AllErrors();
                                if (errors.Any() && errors.FirstOrDefault(violation => violation.Message == ApplicationResources.Instance.GetString("Common.Message.ErrorEntityNotExist")) != null)
                                {
                                    // Only NotExistError violations are cleared. Any others stay
                                    // in result and are still merged into businessResult below.
                                    result.Clear(BusinessErrorKindsPV.EntityRef.NotExistError);
                                    BusinessResult newInsertionresult = new BusinessResult();
                                    // The fallback insert uses its own result, merged straight
                                    // into businessResult, so the message rewrites below do not
                                    // touch its violations. For example, updating five labors
                                    // where one no longer exists gives reallyUpdated 4 and
                                    // reallyImported 1.
                                    farmLaborDalService.AddFarmLabors(farmLaborFilter, collOfFarmLabors, newInsertionresult);
                                    if (!newInsertionresult.HasViolations())
                                    {
                                        reallyImported++;
                                    }
                                    businessResult.Merge(newInsertionresult);
                                }
                            }
                        }
                        else
                        {
                            // Add path: DAL violations land in the labor's result and stop the
                            // count.
                            farmLaborDalService.AddFarmLabors(farmLaborFilter, collOfFarmLabors, result);
                            if (!result.HasViolations())
                            {
                                reallyImported++;
                            }
                        }
                    }
                }
                //Message spécifique
                if (result.HasViolations())
                {
                    // Each violation's first IdResource entry picks a rewrite. Invalid login and
                    // user-already-exists get a localized message formatted with the labor's name.
                    // Role-required and starting-date errors get the name prefixed to their
                    // message.
                    BusinessViolationCollection businessViolationCollection = result.AllViolations();
                    for (int i = 0; i < businessViolationCollection.Count; i++)
                    {
                        if (businessViolationCollection[i].IdResource[0] == "Startup.Errors.InvalidLogin")
                        {
                            businessViolationCollection[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogUserInvalid", farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name);
                        }
                        else if (businessViolationCollection[i].IdResource[0] == "Startup.Errors.UserAlreadyExists")
                        {
                            businessViolationCollection[i].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogUserNotUnique", farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name);
                        }
                        else if (businessViolationCollection[i].IdResource[0] == "Core.Third.Message.UserRoleRequired")
                        {
                            businessViolationCollection[i].Message = farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name + "      " + businessViolationCollection[i].Message;
                        }
                        else if (businessViolationCollection[i].IdResource[0] == "Core.Third.FarmLabor.Message.FarmLaborStartingDateError")
                        {
                            businessViolationCollection[i].Message = farmLabor.ThirdDescription.FirstName + " " + farmLabor.ThirdDescription.Name + "      " + businessViolationCollection[i].Message;
                        }
                    }
                }
                // Every labor's result is merged, clean or not, so the caller gets all violations
                // of the batch.
                businessResult.Merge(result);
            }
        }

        /// <summary>
        /// Saves the juridical status associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveJuridicalStatusAssociations(List<JuridicalStatusRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            // Every association entry writes into this one result, so a failing entry does not
            // stop the later ones.
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            // An empty list makes no calls and returns an empty result.
            if (associations.Count > 0)
            {
                foreach (JuridicalStatusRecognition association in associations)
                {
                    //#34345 - On vérifie que l'id métier qu'on veut enregistrer est bien correct, sinon, on ne l'enregistre pas
                    if (Lanlavik.PV.Common.EnumHelperPV.EnumValueOf<Lanlavik.PV.Common.Third.JuridicalStatusKinds>(association.BusinessId.ToString(CultureInfo.CurrentCulture)) != Lanlavik.PV.Common.Third.JuridicalStatusKinds.Undefined)
                    {
                        // Each kept entry stores one key mapped to the label's code, with the
                        // business id formatted in the current culture and a new IEFilter per
                        // call.
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_JURIDICALSTATUS_NAME", association.Code } }, association.AssociationId, association.BusinessId.ToString(CultureInfo.CurrentCulture), Concept.JuridicalStatus, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the farm labor kinds associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveFarmLaborKindsAssociations(List<FarmLaborKindRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            // Same pattern as the juridical status associations, but for farm labor kinds.
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (FarmLaborKindRecognition association in associations)
                {
                    // A business id of 0 marks an entry with no chosen target, and that entry is
                    // skipped.
                    if (association.BusinessId != 0)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_FARMLABORKIND_KIND", association.Code } }, association.AssociationId, association.BusinessId.ToString(CultureInfo.CurrentCulture), Concept.FarmLaborKind, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the destruction modes associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveDestructionModesAssociations(List<DestructionModeRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (DestructionModeRecognition association in associations)
                {
                    // The business id is nullable here, so both null and 0 are skipped before
                    // Value is read.
                    if (association.BusinessId.HasValue && association.BusinessId != 0)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_DESTRUCTIONMODE_NAMEIP", association.Name } }, association.AssociationId, association.BusinessId.Value.ToString(CultureInfo.CurrentCulture), Concept.DestructionMode, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }


        /// <summary>
        /// Saves the units associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveUnitsAssociations(List<UnitRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (UnitRecognition association in associations)
                {
                    // Entries whose Guid business id is null or empty are skipped. The unit symbol
                    // is the stored label.
                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(association.BusinessId))
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_UNIT_YIELDSYMBOLP", association.Symbol } }, association.AssociationId, association.BusinessId.ToString(), Concept.Unit, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the residues associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveResiduesAssociations(List<ResidueRecognition> associations, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (ResidueRecognition association in associations)
                {
                    // A business id of 0 is skipped. The id is formatted with ToString() here
                    // rather than with the current culture.
                    if (association.BusinessId != 0)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_RESIDUE_NAME", association.Name } }, association.AssociationId, association.BusinessId.ToString(), Concept.Residue, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the operations associations.
        /// </summary>
        /// <param name="recoOperations">The reco operations.</param>
        /// <returns></returns>
        public BusinessResult SaveOperationsAssociations(List<OperationRecognition> recoOperations, Guid id)
        {
            // Unlike the methods above, the result is returned instead of passed out, and the
            // import id parameter is named id.
            BusinessResult result = new BusinessResult();


            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(recoOperations, "recoOperations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(id, "id");

            if (recoOperations.Count > 0)
            {
                foreach (OperationRecognition recoOperation in recoOperations)
                {
                    // Only a null business id is filtered out here. Any other value, whatever its
                    // text, is saved.
                    if (recoOperation.BusinessId != null)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_OPERATION_NAME", recoOperation.Name } }, recoOperation.AssociationId, recoOperation.BusinessId.ToString(), Concept.Operation, id, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the targets associations.
        /// </summary>
        /// <param name="recoTargets">The reco targets.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public BusinessResult SaveTargetsAssociations(List<TargetRecognition> recoTargets, Guid id)
        {
            // Follows the same return-value pattern as the operations associations.
            BusinessResult result = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(recoTargets, "recoTargets");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(id, "id");

            if (recoTargets.Count > 0)
            {
                foreach (TargetRecognition recoTarget in recoTargets)
                {
                    // A null business id means the target was not recognized, and that entry is
                    // skipped.
                    if (recoTarget.BusinessId != null)
                    {

                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_TARGET_NAME", recoTarget.Name } }, recoTarget.AssociationId, recoTarget.BusinessId.ToString(), Concept.Target, id, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the animal categories associations.
        /// </summary>
        /// <param name="recoAnimalCategories">The reco animal categories.</param>
        /// <param name="importId">The import id.</param>
        /// <returns></returns>
        public BusinessResult SaveAnimalCategoriesAssociations(List<AnimalCategoryRecognition> recoAnimalCategories, Guid importId)
        {
            // Same return-value pattern, keyed by animal category name.
            BusinessResult result = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(recoAnimalCategories, "recoAnimalCategories");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (recoAnimalCategories.Count > 0)
            {
                foreach (AnimalCategoryRecognition recoAnimalCategory in recoAnimalCategories)
                {
                    // Skips entries whose Guid business id is null or empty.
                    if ((Lanlavik.GuidHelper.IsNullOrEmpty(recoAnimalCategory.BusinessId)) == false)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_ANIMALCATEGORY_NAME", recoAnimalCategory.Name } }, recoAnimalCategory.AssociationId, recoAnimalCategory.BusinessId.ToString(), Concept.AnimalCategory, importId, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the crops associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <param name="businessResult">The business result.</param>
        public void SaveCropsAssociations(List<CropRecognition> associations, Guid importId, out BusinessResult businessResult, string key)
        {
            // key selects which label is stored for every entry in this call.
            businessResult = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (CropRecognition association in associations)
                {
                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(association.BusinessId))
                    {
                        Dictionary<string, string> dic = new Dictionary<string, string>();

                        // Only an exact, case-sensitive match of VAR_CROP_CODEOFAG stores the OFAG
                        // code. Any other key, including null or "var_crop_codeofag", stores the
                        // association label under VAR_CROP_NAMEP.
                        if (string.Equals(key, "VAR_CROP_CODEOFAG", StringComparison.Ordinal))
                        {
                            dic.Add("VAR_CROP_CODEOFAG", association.OFAGCode);
                        }
                        else
                        {
                            dic.Add("VAR_CROP_NAMEP", association.AssociationLabel);
                        }

                        // The dictionary always holds exactly one entry, chosen above.
                        IEDalService.SaveAssociation(dic, association.AssociationId, association.BusinessId.ToString(), Concept.Crop, importId, businessResult, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }
        }

        /// <summary>
        /// Saves the laboratories associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <returns></returns>
        public BusinessResult SaveLaboratoriesAssociations(List<LaboratoryRecognition> associations, Guid importId)
        {
            // Same return-value pattern, keyed by laboratory name.
            BusinessResult result = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (LaboratoryRecognition association in associations)
                {
                    if ((Lanlavik.GuidHelper.IsNullOrEmpty(association.BusinessId)) == false)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_LABORATORY_NAME", association.Name } }, association.AssociationId, association.BusinessId.ToString(), Concept.Laboratory, importId, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the supplies associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <returns></returns>
        public BusinessResult SaveSuppliesAssociations(List<SupplyRecognition> associations, Guid importId)
        {
            // Same return-value pattern, but the stored label is AssociationLabel rather than
            // Name.
            BusinessResult result = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (SupplyRecognition association in associations)
                {
                    if ((Lanlavik.GuidHelper.IsNullOrEmpty(association.BusinessId)) == false)
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_SUPPLY_NAME", association.AssociationLabel } }, association.AssociationId, association.BusinessId.ToString(), Concept.Supply, importId, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the external thirds associations.
        /// </summary>
        /// <param name="associations">The associations.</param>
        /// <param name="importId">The import id.</param>
        /// <returns></returns>
        public BusinessResult SaveExternalThirdsAssociations(List<ExternalThirdRecognition> associations, Guid importId, string variable)
        {
            // The caller supplies the dictionary key through variable, so one method serves every
            // third variable.
            BusinessResult result = new BusinessResult();

            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(associations, "associations");
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(importId, "importId");

            if (associations.Count > 0)
            {
                foreach (ExternalThirdRecognition association in associations)
                {
                    if ((Lanlavik.GuidHelper.IsNullOrEmpty(association.BusinessId)) == false)
                    {
                        // The value joins Name and the FarmGroupId text with no separator. For
                        // example, Name "ABC" gives "ABC" followed directly by the id text, so the
                        // same name in two farm groups makes two distinct keys.
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { variable, association.Name + association.FarmGroupId.ToString() } }, association.AssociationId, association.BusinessId.ToString(), Concept.Third, importId, result, new Lanlavik.PV.Common.Import.IEFilter());
                    }
                }
            }

            return result;
        }
    }
}
#endregion Lanlavik.PV.Core.Services
