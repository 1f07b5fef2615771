/*
 * Sets up and validates an average livestock fertilizer entry. InitializeDefaultValues copies the
 * given distribution onto a new instance, while CheckAverageLivestockFertilizer, used during
 * saving, passes the entry to CheckRequiredFields. That check adds a blocking violation to the
 * shared BusinessResult when FertilizerId is unset, so problems are recorded in that result.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Règle de calcul pour l'objet AverageLivestockFertilizer
    /// </summary>
    public class AverageLivestockFertilizerRule
    {

        #region Création par défaut

        /// <summary>
        /// Only Distribution is assigned here; every other property keeps whatever value the
        /// instance already holds.
        /// </summary>
        public void InitializeDefaultValues(
            Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestockFertilizer newAverageLivestockFertilizer,
            decimal distribution,
            Data.BusinessResult businessResult)
        {
            // The null check comes before the assignment below, which dereferences the instance.
            ParameterHelper.CheckNullParameter(
                parameter: newAverageLivestockFertilizer,
                parameterName: "newAverageLivestockFertilizer");

            newAverageLivestockFertilizer.Distribution = distribution;
        }

        #endregion

        #region Vérification des données

        /// <summary>
        /// Permet de vérifier les données pendant le processus d'enregistrement
        /// </summary>
        /// <param name="averageLivestockFertilizer">Instance d'AverageLivestockFertilizer à vérifier</param>
        /// <param name="businessResult">BusinessResult associé à l'opération d'enregistrement</param>
        public void CheckAverageLivestockFertilizer(AverageLivestockFertilizer averageLivestockFertilizer, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter( averageLivestockFertilizer, "averageLivestockFertilizer" );

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            //Vérification des champs réquis
            CheckRequiredFields(averageLivestockFertilizer, businessResult);
        }

        /// <summary>
        /// Permet de controler les champs réquis
        /// </summary>
        /// <param name="averageLivestockFertilizer">Instance d'AverageLivestockFertilizer à vérifier</param>
        /// <param name="businessResult">BusinessResult associé à l'opération d'enregistrement</param>
        private void CheckRequiredFields(AverageLivestockFertilizer averageLivestockFertilizer, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestockFertilizer, "averageLivestockFertilizer");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // FertilizerId is the only required field checked here, so a missing value yields
            // exactly one Blocking violation.
            if (GuidHelper.IsNullOrEmpty(averageLivestockFertilizer.FertilizerId))
            {
                // The violation is filed under this entity and under the property name given as a
                // string, so renaming FertilizerId also means changing this literal.
                businessResult.EntitiesRef[averageLivestockFertilizer].PropertiesRef[
                        "FertilizerId"].Violations
                    .Add(
                        BusinessErrorKindsPV.FieldRef.Required,
                        Data.BusinessViolationLevel.Blocking,
                        "Core.Fertilizing.AverageLivestock.Message.FertilizerIdRequiredError"
                    );
            }         
        }

        #endregion

    }
}
