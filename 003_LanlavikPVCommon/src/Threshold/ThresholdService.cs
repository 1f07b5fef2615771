using System;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>
    /// Class de métier permettant de gèrer les seuils et leur indication
    /// </summary>
    public class ThresholdService : ServiceBase, IThresholdService
    {
        #region Core

        /// <summary>
        /// Récupération d'une valeur de seuil
        /// </summary>
        /// <param name="thresholdConcept">Nature du seuil</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">résultat à  mettre à jour avec les éventuels erreurs</param>
        /// <returns>Threshold value</returns>
        public static int GetThresholdValue(ThresholdConcept thresholdConcept, ConnectBase connect, BusinessResult businessResult)
        {
            int resultThreshold = 0;

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Mode chargement partiel
            if (SyncSqlQueryService.CurrentSyncContext != null && SyncSqlQueryService.CurrentSyncContext.DynamicThreshold > 0)
            {
                resultThreshold = GetDynamicThreshold();
            }
            else if (thresholdConcept != ThresholdConcept.Unknown)
            {
                BusinessResult<Threshold> threshold = ThresholdService.GetThreshold(thresholdConcept, connect);
                businessResult.Merge(threshold);
                // This checks the merged businessResult, so an earlier error from the caller also
                // stops the threshold from being applied and the method returns 0.
                if (businessResult.IsSuccess && threshold.Value != null)
                {
                    resultThreshold = threshold.Value.Value;
                    //Si le maxrecord est plus petit que le seuil, on utilise cette valeur
                    resultThreshold = SqlQueryService.GetComputedThreshold(resultThreshold);
                }
            }

            return resultThreshold;
        }
        /// <summary>
        /// Récupération du dynamique threshold 
        /// </summary>
        /// <returns></returns>
        public static int GetDynamicThreshold()
        {
            return SyncSqlQueryService.CurrentSyncContext.DynamicThreshold;
        }

        /// <summary>
        /// This method leaves Value unset when no threshold exists for the concept in either
        /// domain, because the load succeeded but returned an empty collection. Unknown leaves
        /// Value unset.
        /// </summary>
        private static BusinessResult<Threshold> GetThreshold(ThresholdConcept thresholdConcept, ConnectBase connect)
        {
            BusinessResult<Threshold> result = new BusinessResult<Threshold>();
            if (thresholdConcept != ThresholdConcept.Unknown)
            {
                ConfigurationType configType = DeploymentMode.ConfigType;
                ThresholdCollection thresholds = ThresholdDalService.LoadThresholds(thresholdConcept, configType, connect, result);
                if (result.IsSuccess && thresholds.Any())
                {
                    result.Value = thresholds[0];
                }
            }
            return result;
        }

        /// <summary>
        /// Recupération d'un Seuil par type
        /// </summary>
        /// <param name="thresholdConcept">Seuil type ThresholdConcept</param>        
        public BusinessResult<Threshold> GetThreshold(ThresholdConcept thresholdConcept)
        {
            return GetThreshold(thresholdConcept, (ConnectBase)null);
        }

        /// <summary>
        /// Récupération d'une valeur de seuil lieu aux données
        /// </summary>
        /// <param name="thresholdConcept">Type de valeur souhaitée</param>
        /// <returns>Une valeur entière</returns>
        public BusinessResult<int> GetThresholdValue(ThresholdConcept thresholdConcept)
        {
            BusinessResult<int> result = new BusinessResult<int>();
            // Passing a null connection here matches every other call in this class with a null
            // ConnectBase.
            int resultThreshold = GetThresholdValue(thresholdConcept, null, result);
            result.Value = resultThreshold;
            return result;
        }

        /// <summary>
        /// Récupérer la valeur de seuil globale pour déclenché l'affichage des boîtes de dialogues "Afficher tout" et "Afficher une page"
        /// </summary>
        /// <param name="thresholdConcept">Seuil concerné par le déclanchement d'un affichage partiel</param>
        /// <param name="connect">Connection du tier</param>
        /// <param name="businessResult">Résulat partagé entre les différentes méthodes appellées</param>
        /// <returns>le seuil correspondant au déclanchement</returns>
        public static int GetInputThresholdValue(ThresholdConcept thresholdConcept, ConnectBase connect, BusinessResult businessResult)
        {
            int resultThreshold = 0;


            ThresholdCollection thresholds;
            ConfigurationType configType = DeploymentMode.ConfigType;
            // The threshold is the page size times the number of blocks. For example, Value 50
            // with BlockValue 4 gives 200. It is 0 when the concept is Unknown, when there are
            // violations, or when no row exists.
            if (thresholdConcept != ThresholdConcept.Unknown)
            {
                thresholds = ThresholdDalService.LoadThresholds(thresholdConcept, configType, connect, businessResult);
                // This reads businessResult without a null check, so a null argument throws here
                // even though LoadThresholds would accept it.
                if (!businessResult.HasViolations() && thresholds != null && thresholds.Any())
                    resultThreshold = thresholds.First().Value * thresholds.First().BlockValue;
            }

            return resultThreshold;
        }

        /// <summary>
        /// Permet de calculer un nombre de bloc par rapport à un nombre d'items et un seuil
        /// </summary>
        /// <param name="itemNumber">Nombre d'items</param>
        /// <param name="thresholdConcept">Enum du seuil souhaité</param>
        /// <param name="connect">Connexion à utiliser</param>
        /// <param name="businessResult">Résultat à remplir</param>
        /// <returns></returns>
        public static int GetBlocksNumber(int itemNumber, ThresholdConcept thresholdConcept, ConnectBase connect, BusinessResult businessResult)
        {
            int resultThreshold = 0;

            ThresholdCollection thresholds;
            ConfigurationType configType = DeploymentMode.ConfigType;
            if (thresholdConcept != ThresholdConcept.Unknown)
            {
                thresholds = ThresholdDalService.LoadThresholds(thresholdConcept, configType, connect, businessResult);
                // The block count is the item count divided by Value, rounded up. For example, 101
                // items with Value 50 gives 3. A Value of 0 throws DivideByZeroException.
                if (!businessResult.HasViolations() && thresholds != null && thresholds.Any())
                    resultThreshold = (int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Up, (decimal)itemNumber / thresholds.First().Value, 0);
            }
            return resultThreshold;
        }

        #endregion

        #region Business

        /// <summary>Récupérer les seuils de la configuration de l'application.</summary>
        /// <returns>Les définitions de seuils.</returns>
        public Lanlavik.Data.BusinessResult<ThresholdCollection> GetThresholds(Lanlavik.ServiceModel.Configuration.ConfigurationType configurationType)
        {
            ParameterHelper.CheckNullParameter(configurationType, "configurationType");

            Lanlavik.Data.BusinessResult<ThresholdCollection> error = new Lanlavik.Data.BusinessResult<ThresholdCollection>();
            // Passing null as the concept loads every concept for this configuration, with company
            // values taking priority over shared ones.
            error.Value = ThresholdDalService.LoadThresholds(null, configurationType, null, error);
            
            return error;
        }

        /// <summary>Vérifier si les données sont présentes avec les critère seuil définit.</summary>
        /// <param name="dataReader">Le dataReader utilisé par le Loader.</param>
        /// <param name="filter">Le critère pour contrôler les données.</param>
        /// <returns>Une résultat métier vide si pas d'erreur, sinon le résultat décrit le problème.</returns>
        public static Lanlavik.Data.BusinessResult CheckThreshold(IDataReader dataReader, FilterBase filter)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();

            // Only the first explicit load, with no LastLoadedId, reads the count result set.
            // Later pages leave the reader positioned as it was.
            if (GuidHelper.IsNullOrEmpty(filter.LastLoadedId) && filter.LoadingType == LoadingType.Explicit)
            {
                dataReader.Read();
                // The count is compared with Value times BlockValue, the same figure that
                // GetInputThresholdValue returns. Going over that limit is reported as
                // HasTooManyItems.
                if (SqlQueryService.GetInt32FromDataReader(dataReader, "EntitiesCount") > (filter.InputThreshold.Value * filter.InputThreshold.BlockValue))
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.Rule.HasTooManyItems, Lanlavik.Data.BusinessViolationLevel.Error);
                }
                if (filter.LoadingType == LoadingType.Explicit)
                {
                    // The reader moves past the count result set so the Loader reads the entity
                    // rows next. The outer condition already guarantees this test is true.
                    dataReader.NextResult();
                }
            }

            return businessResult;
        }

        /// <summary>Recupérer un seuil selon le concept associé et la configuration passée en paramètre.</summary>
        /// <param name="thresholdConcept">Le concept associé au seuil.</param>
        /// <param name="configurationType">Le type de configuration pour laquelle existe le seuil.</param>
        /// <param name="isUserData">Flag d'utilisation du domaine d'accès.</param>
        /// <returns>Le seuil recherché.</returns>
        public Lanlavik.Data.BusinessResult<Threshold> LoadThreshold(ThresholdConcept? thresholdConcept, Lanlavik.ServiceModel.Configuration.ConfigurationType configurationType, bool isUserData)
        {
            Lanlavik.Data.BusinessResult<Threshold> result = new Lanlavik.Data.BusinessResult<Threshold>();
            Lanlavik.Data.BusinessResult resultload = new Lanlavik.Data.BusinessResult();
            // This overload reads only one domain, chosen by isUserData, with no fallback from
            // company to shared values. A null collection, which happens when the session throws
            // early, would make FirstOrDefault throw.
            ThresholdCollection thresholds = ThresholdDalService.LoadThresholds(thresholdConcept, configurationType, isUserData, null, resultload);
            result.Merge(resultload);
            result.Value = thresholds.FirstOrDefault();

            return result;
        }

        #endregion
    }
}
