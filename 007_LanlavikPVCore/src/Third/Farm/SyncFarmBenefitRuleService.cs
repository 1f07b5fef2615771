/*
 * Checks the harvest year and the start and end company labors referenced by synchronized farm
 * benefits, and builds the message text shown for a benefit whose reference fails the check.
 * CheckLinkedData runs the harvest-year check and then the two company-labor checks, merging each
 * result of the inherited CheckExistingData into one BusinessResult. Each check passes a parameter
 * object whose flag tells the overridden GetSyncMessage which referenced record to describe.
 * GetSyncMessage then loads that record through a lookup cache and inserts its description into
 * the resource string named by MessageId.
 */
using System.Collections.Generic;
using System.Text;

using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Sync;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    #region SyncRuleService

    /// <summary>
    /// Sync rule service for Benefit entities, using SyncFarmBenefitMessageParameters so each check
    /// can carry its own message id, error kind and display flag.
    /// </summary>
    public class SyncFarmBenefitRuleService : SyncRuleService<Benefit, SyncFarmBenefitMessageParameters>
    {
        /// <summary>
        /// Vérifie les données liées : HarvestYear et CompanyLabor
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public BusinessResult CheckLinkedData(List<Benefit> entities)
        {
            // A single result gathers the violations of all three checks, harvest years first and
            // then company labors.
            BusinessResult br = new BusinessResult();
            CheckHarvestYears(entities, br);
            CheckCompanyLabors(entities, br);
            return br;
        }

        /// <summary>
        /// Vérifie l'existence des salariés de début et de fin
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="br"></param>
        private void CheckCompanyLabors(List<Benefit> entities, BusinessResult br)
        {
            // The start labor id is checked against the CompanyLaborId column of PV.CompanyLabor;
            // IsStartCompanyLaborShowing makes GetSyncMessage describe the start labor.
            br.Merge(CheckExistingData(entities, (entity) => entity.StartCompanyLaborId,
                new SyncFarmBenefitMessageParameters()
                {
                    MessageId = "Core.Third.Farm.Message.DeletedCompanyLaborSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                    IsStartCompanyLaborShowing = true
                }, "PV.CompanyLabor", "CompanyLaborId"));

            // Same message and table as the start check; only the selected id and the
            // IsEndCompanyLaborShowing flag differ, so the message names the end labor.
            br.Merge(CheckExistingData(entities, (entity) => entity.EndCompanyLaborId,
               new SyncFarmBenefitMessageParameters()
               {
                   MessageId = "Core.Third.Farm.Message.DeletedCompanyLaborSyncMessage",
                   ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                   IsEndCompanyLaborShowing = true
               }, "PV.CompanyLabor", "CompanyLaborId"));
        }

        private void CheckHarvestYears(List<Benefit> entities, BusinessResult br)
        {
            // Harvest years are matched on the Id column of PV.HarvestYear, not on a HarvestYearId
            // column.
            br.Merge(CheckExistingData(entities, (entity) => entity.HarvestYearId,
                new SyncFarmBenefitMessageParameters()
                {
                    MessageId = "Core.Third.Farm.Message.DeletedHarvestYearSyncMessage",
                    ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted,
                    IsHarvestYearShowing = true
                }, "PV.HarvestYear", "Id"));
        }
     

        protected override string GetSyncMessage(Benefit entity, SyncFarmBenefitMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            // The resource string is used below as a composite format whose argument is the entity
            // description.
            string res = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            string entityDescription = string.Empty;
            LookupCompanyLabor companyLabor = null;

            // The branches are exclusive and tried in order start, end, harvest year; a set flag
            // with a null id falls through to the next test, so IsStartCompanyLaborShowing with no
            // start id and no other flag set leaves the description empty.
            if (syncMessageParameters.IsStartCompanyLaborShowing && entity.StartCompanyLaborId.HasValue)
            {
                companyLabor = new LoadThirdService().GetCompanyLabor(entity.StartCompanyLaborId.Value,
                    GetLookupCache<LookupCompanyLabor>());
            }
            else if (syncMessageParameters.IsEndCompanyLaborShowing && entity.EndCompanyLaborId.HasValue)
            {
                companyLabor = new LoadThirdService().GetCompanyLabor(entity.EndCompanyLaborId.Value,
                    GetLookupCache<LookupCompanyLabor>());
            }
            else if (syncMessageParameters.IsHarvestYearShowing)
            {
                // Récupération de l'année de campagne pour affichage dans le message
                LookupHarvestYear harvestYear = LoadListService.GetHarvestYear(entity.HarvestYearId,
                                                                               GetLookupCache<LookupHarvestYear>(),
                                                                               connect,
                                                                               businessResult);
                // A harvest year that cannot be loaded yields an empty description; otherwise
                // YearId is written with invariant digits.
                entityDescription = (harvestYear==null) ? string.Empty : harvestYear.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            if(companyLabor != null)
            {
                // Name and FirstName are joined with no separator, so "Dupont" and "Jean" give
                // "DupontJean".
                entityDescription = companyLabor.Name + companyLabor.FirstName;
            }

            // When no branch found a record, the message is formatted with an empty string as its
            // argument.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, res, entityDescription);
        }
    }
    #endregion SyncRuleService
}
