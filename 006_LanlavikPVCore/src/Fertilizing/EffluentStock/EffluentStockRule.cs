using System;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    using Lanlavik.PV.Common.Fertilizing.EffluentStock;

    /// <summary>
    /// Règle de calcul pour l'objet EffluentStock
    /// </summary>
    public class EffluentStockRule
    {

        #region Création par défaut

        /// <summary>
        /// Sets the defaults of a new stock record: a fresh Id, the harvest year, the optional
        /// farm, and zeroed treatment and ending stock. It does not validate surface or
        /// harvestYearId.
        /// </summary>
        public static void InitializeDefaultValues(
            Lanlavik.PV.Common.Fertilizing.EffluentStock.EffluentStock newEffluentStock,
            Guid harvestYearId,Guid? farmId,decimal surface)
        {
            // Fails on a null record before any property is written.
            ParameterHelper.CheckNullParameter(
                parameter       : newEffluentStock,
                parameterName   : "newEffluentStock");

            //Initialisation des propriétés hébérgées sur le français
            //**********************************
            newEffluentStock.Id = Guid.NewGuid();

            //Propriété Année Culturale
            //**********************************
            newEffluentStock.HarvestYearId = harvestYearId;

            //Préselection de la ferme
            if (!GuidHelper.IsNullOrEmpty(farmId))
            {
                // A null or empty farmId leaves FarmId untouched, so CheckRequiredFields will flag
                // it when saving unless it is set in between.
                newEffluentStock.FarmId = farmId.Value;
            }

            // Treatment starts at 0, the lower bound accepted by CheckConsistency, so a fresh
            // record passes the range check.
            newEffluentStock.Treatment = new decimal(0);
            // Zero marks the previous harvest year stock as not modified.
            newEffluentStock.IsPreviousHarvestYearStockModified = (short)0;

            //Initialisation de la surface de la ferme et du stock final
            //*********************************
            newEffluentStock.Surface = surface;
            // The ending stock starts at zero. Surface is taken as given and is not range-checked
            // here or on save.
            newEffluentStock.EndingStock = new decimal(0);
        }

        #endregion

        #region Vérification des données

        /// <summary>
        /// Permet de vérifier les données pendant le processus d'enregistrement
        /// </summary>
        /// <param name="effluentStock">Instance d'EffluentStock à vérifier</param>
        /// <param name="businessResult">BusinessResult associé à l'opération d'enregistrement</param>
        public void CheckEffluentStock(EffluentStock effluentStock, BusinessResult businessResult)
        {
            // Required fields are checked first, then consistency. Both run, so one call can
            // return several violations.
            ParameterHelper.CheckNullParameter( effluentStock, "effluentStock" );

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            //Vérification des champs réquis
            CheckRequiredFields(effluentStock, businessResult);

            //Vérification des conformités
            CheckConsistency(effluentStock, businessResult);
        }

        /// <summary>
        /// Permet de controler les champs réquis
        /// </summary>
        /// <param name="effluentStock">Instance d'EffluentStock à vérifier</param>
        /// <param name="businessResult">BusinessResult associé à l'opération d'enregistrement</param>
        private void CheckRequiredFields(EffluentStock effluentStock, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // A missing fertiliser is Blocking, so the record cannot be saved without one.
            if (GuidHelper.IsNullOrEmpty(effluentStock.FertilizerId))
            {
                businessResult.EntitiesRef[effluentStock].PropertiesRef["FertilizerId"].Violations
                    .Add(                
                        BusinessErrorKindsPV.FieldRef.Required,
                        Data.BusinessViolationLevel.Blocking,
                        "Core.Fertilizing.EffluentStock.Message.FertilizerIdRequiredError"
                    );
            }

            if (GuidHelper.IsNullOrEmpty(effluentStock.FarmId))
            {
	            businessResult.EntitiesRef[effluentStock].PropertiesRef["FarmId"].Violations
                    .Add(                
                        BusinessErrorKindsPV.FieldRef.Required,
                        Data.BusinessViolationLevel.Blocking,
                        "Core.Fertilizing.EffluentStock.Message.FarmIdRequiredError"
                    );
            }          
        }

        /// <summary>
        /// Permet de controler les contraintes de cohérence
        /// </summary>
        /// <param name="effluentStock">Instance d'EffluentStock à vérifier</param>
        /// <param name="businessResult">BusinessResult associé à l'opération d'enregistrement</param>
        internal static void CheckConsistency(EffluentStock effluentStock, BusinessResult businessResult)
        {
            // This is internal static so it can be called without an instance elsewhere in this
            // assembly.
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            //Vérification que le pourcentage de traitement est compris entre 0 et 100
            if (effluentStock.Treatment < decimal.Zero || effluentStock.Treatment > 100)
            {
	            // Both bounds are inclusive: 0 and 100 pass, while -0.01 and 100.01 are flagged as
	            // Blocking.
	            businessResult.EntitiesRef[effluentStock].PropertiesRef["Treatment"].Violations
                    .Add(                
                        BusinessErrorKindsPV.FieldRef.Consistency,
                        Data.BusinessViolationLevel.Blocking,
                        "Core.Fertilizing.EffluentStock.Message.TreatmentRangeError"
                    );
            }

            // A farm marked as not producing (IsProducedInFarm 0) with estimated production above
            // zero and no imported quantity gets only a Warning, so the save is not blocked. For
            // example, production 12 with imports 0 warns, while imports 5 does not.
            if (effluentStock.IsProducedInFarm == 0 && effluentStock.EstimatedProduction > decimal.Zero && effluentStock.ImportedQuantity == decimal.Zero)
            {
                businessResult.EntitiesRef[effluentStock].PropertiesRef["EstimatedProduction"].Violations
                    .Add(                
                        BusinessErrorKindsPV.FieldRef.Consistency,
                        Data.BusinessViolationLevel.Warning,
                        "Core.Fertilizing.EffluentStock.Message.EstimatedProductionWarning"
                    );
            }
        }

        #endregion

    }
}
