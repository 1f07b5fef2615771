/*
 * Fills in and checks "other credit cost" records before they are saved. InitializeDefaultValues
 * prepares a new record: it gives it a fresh id and dates, resolves its farm from the argument or
 * from the default filter settings, and takes the harvest year from those settings.
 * CheckRequiredFields then reports, in a BusinessResult, whichever of farm, item, amount and date
 * are still missing. CheckOtherCreditCostSupport validates one support's surface into a result
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;


namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    using Lanlavik.PV.Common.Economic.OtherCreditCost;

    /// <summary>
    /// Holds no state, so one instance can serve any number of records.
    /// </summary>
    public class OtherCreditCostRule
    {
        /// <summary>
        /// Initialiser les valeurs par défaut d'une autre charge ou d'un autre produit à saisir
        /// </summary>
        /// <param name="newOtherCreditCost">Objet a initialiser</param>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="economicItemId">Identifiant de l'Article.</param>
        /// <param name="defautFilterSettings">Paramètrage filtre par defaut</param>
        /// <returns>Les erreurs</returns>
        public BusinessResult InitializeDefaultValues(OtherCreditCost newOtherCreditCost, Guid farmId, Guid? economicItemId, DefaultFilterSettings defautFilterSettings)
        {
            var businessResult = new BusinessResult();
            // Both arguments are checked before any field is written, because defautFilterSettings
            // is read below for the farm and the harvest year.
            ParameterHelper.CheckNullParameter(newOtherCreditCost, nameof(newOtherCreditCost));
            ParameterHelper.CheckNullParameter(defautFilterSettings, nameof(defautFilterSettings));

            newOtherCreditCost.Id = Guid.NewGuid();
            newOtherCreditCost.InputDate = DateTime.Today;

            // A null or empty economicItemId leaves EconomicItemId as it was, so
            // CheckRequiredFields will still flag it unless it was set beforehand.
            if (!GuidHelper.IsNullOrEmpty(economicItemId))
                newOtherCreditCost.EconomicItemId = economicItemId.Value;

            // An explicit farm takes precedence; passing Guid.Empty falls back to the default farm
            // from the filter settings.
            if (!GuidHelper.IsNullOrEmpty(farmId))
                newOtherCreditCost.FarmId = farmId;
            else
                newOtherCreditCost.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId(defautFilterSettings);

            newOtherCreditCost.HarvestYearId = defautFilterSettings.HarvestYearId;
            // InputDate holds today at midnight, while OrderDate keeps the current time of day.
            newOtherCreditCost.OrderDate = DateTime.Now;
            // Starting from null rather than zero makes CheckRequiredFields report the amount
            // until a value is entered; an entered 0 passes.
            newOtherCreditCost.TotalAmount = null;
            newOtherCreditCost.OtherCreditCostSupports = new List<OtherCreditCostSupport>();
            return businessResult;
        }

        /// <summary>
        /// Vérification des champs obligatoires d'un réglement.
        /// </summary>
        /// <param name="otherCreditCost">Objet à vérifier</param>
        /// <returns>Les erreurs</returns>
        /// <remarks>Ajouter ici toute autre vérification automatique d'une entrée d'approvisionnement à l'enregistrement des modifications</remarks>
        public BusinessResult CheckRequiredFields(OtherCreditCost otherCreditCost)
        {
            var businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(otherCreditCost, nameof(otherCreditCost));

            if (GuidHelper.IsNullOrEmpty(otherCreditCost.FarmId))
                businessResult.AddError(() => otherCreditCost.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.OtherCreditCost.Message.OtherCreditCostFarmRequiredError");

            if (GuidHelper.IsNullOrEmpty(otherCreditCost.EconomicItemId))
                businessResult.AddError(() => otherCreditCost.EconomicItemId, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.OtherCreditCost.Message.OtherCreditCostEconomicItemRequiredError");

            if (otherCreditCost.TotalAmount == null)
                businessResult.AddError(() => otherCreditCost.TotalAmount, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.OtherCreditCost.Message.OtherCreditCostTotalAmountRequiredError");

            // Both null and DateTime.MinValue count as a missing date.
            if (otherCreditCost.InputDate == null || otherCreditCost.InputDate == DateTime.MinValue)
                businessResult.AddError(() => otherCreditCost.InputDate, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.OtherCreditCost.Message.OtherCreditCostDateRequiredError");

            return businessResult;
        }

        /// <summary>
        /// Adds a MustCorrect violation to the caller's result when a support's surface is zero or
        /// negative. For example, 0 or -1.5 is flagged and 0.01 passes.
        /// </summary>
        public void CheckOtherCreditCostSupport(OtherCreditCostSupport support, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(support, nameof(support));

            //Si BusinessResult null on l'initialise
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            // Vérification de la surface.
            if (support.Surface <= 0)
            {
                // The violation is keyed to this support entity and its Surface property, so it is
                // tied to the specific row rather than to the header.
                businessResult.EntitiesRef[support].PropertiesRef[nameof(OtherCreditCostSupport.Surface)].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.MustCorrect, "Core.Economic.OtherCreditCost.Message.OtherCreditCostSupportRequiredSurface");
            }

        }
    }
}
