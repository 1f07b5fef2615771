using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;

namespace Lanlavik.PV.Core.Fertilizing.EffluentStock
{
    /// <summary>
    /// Service côté serveur de gestion des stocks d'effluents
    /// </summary>
    public class InputEffluentStockService : ServiceBase, IInputEffluentStockService
    {
        #region EffluentStock

        /// <summary>
        /// Procédure de création d'un EffluentStock
        /// </summary>
        /// <param name="effluentStock">EffluentStock</param>
        /// <param name="businessResult">businessResult</param>
        public void AddEffluentStock(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, out BusinessResult businessResult)
        {
            // Premiers paramètres obligatoires non null
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            // Instancier le businessResult
            businessResult = new BusinessResult();

            // On lance les vérifications métier
            // Vérification unicité
            new EffluentStockRuleService().CheckEffluentStockUnicity(effluentStock, businessResult);

            // Vérification de la cohérence engrais / exploitation
            new EffluentStockRuleService().CheckEffluentStockConsistency(effluentStock, businessResult);

            // Si aucune erreur on procède à l'ajout
            if (!businessResult.HasViolations())
            {
                // Validation runs before this point, on separate connections and outside any
                // shared transaction, so a duplicate inserted in between is left to the database
                // constraints and the handler.
                EffluentStockDalService effluentStockDalService = new EffluentStockDalService();
                EffluentStockFilter effluentStockFilter = new EffluentStockFilter();
                EffluentStockCollection effluentStockCollection = new EffluentStockCollection();
                effluentStockCollection.Add(effluentStock);

                // The filter is empty and the connection is null, so the DAL service provides its
                // own connection.
                effluentStockDalService.AddEffluentStocks(effluentStockFilter, effluentStockCollection, null, businessResult);
            }
        }

        /// <summary>
        /// Procédure de récupération des effluent stocks d'une exploitation et d'une année de récolte
        /// </summary>
        /// <param name="effluentStockFilter">Bloc de paramètres permettant de filtrer les effluent stock</param>
        /// <param name="businessResult">résultats métier</param>
        /// <returns>Une collection d'<see cref="Common.Fertilizing.EffluentStock.EffluentStock">Stock d'effluents</see></returns>
        public EffluentStockCollection LoadEffluentStocks(EffluentStockFilter effluentStockFilter, out BusinessResult businessResult)
        {
            // Contrôle des entrées
            ParameterHelper.CheckNullParameter(effluentStockFilter, "effluentStockFilter");

            // Initialisation des sorties
            businessResult = new BusinessResult();

            EffluentStockDalService effluentStockDalService = new EffluentStockDalService();

            // Both the transaction/connection arguments are null, so the DAL service opens its own
            // connection.
            return effluentStockDalService.LoadEffluentStocks(effluentStockFilter, null, null, businessResult);
        }

        /// <summary>
        /// Procédure de mise à jour d'un EffluentStock
        /// </summary>
        /// <param name="effluentStock">EffluentStock</param>
        /// <param name="businessResult">businessResult</param>
        public void UpdateEffluentStock(Common.Fertilizing.EffluentStock.EffluentStock effluentStock, out BusinessResult businessResult)
        {
            // Premiers paramètres obligatoires non null
            ParameterHelper.CheckNullParameter(effluentStock, "effluentStock");

            // Instancier le businessResult
            businessResult = new BusinessResult();

            // On lance les vérifications métier
            // Vérification unicité
            new EffluentStockRuleService().CheckEffluentStockUnicity(effluentStock, businessResult);

            // Vérification de la cohérence engrais / exploitation
            new EffluentStockRuleService().CheckEffluentStockConsistency(effluentStock, businessResult);

            // Si aucune erreur on procède à la mise à jour
            if (!businessResult.HasViolations())
            {
                // The same validation as for adding: the unicity check excludes this stock's own
                // Id so the stock can be saved unchanged.
                EffluentStockDalService effluentStockDalService = new EffluentStockDalService();
                EffluentStockFilter effluentStockFilter = new EffluentStockFilter();
                EffluentStockCollection effluentStockCollection = new EffluentStockCollection();
                effluentStockCollection.Add(effluentStock);

                effluentStockDalService.UpdateEffluentStocks(effluentStockFilter, effluentStockCollection, businessResult);
            }
        }

        /// <summary>
        /// Procédure de mise à jour d'une liste d'EffluentStock
        /// </summary>
        /// <param name="effluentStocks">EffluentStocks</param>
        /// <param name="businessResult">businessResult</param>
        public static void UpdateEffluentStocks(EffluentStockCollection effluentStocks, out BusinessResult businessResult)
        {
            //Premiers paramètres obligatoires non null
            ParameterHelper.CheckNullParameter(effluentStocks, "effluentStocks");

            //Instancier le businessResult
            businessResult = new BusinessResult();

            // Every stock is checked before anything is written. A single violation anywhere
            // blocks the update of the whole collection. Stocks in the same collection are not
            // checked against one another, only against the database.
            foreach (Common.Fertilizing.EffluentStock.EffluentStock effluentStock in effluentStocks)
            {
                // On lance les vérifications métier
                // Vérification unicité
                new EffluentStockRuleService().CheckEffluentStockUnicity(effluentStock, businessResult);

                // Vérification de la cohérence engrais / exploitation
                new EffluentStockRuleService().CheckEffluentStockConsistency(effluentStock, businessResult);
            }

            //Si aucune erreur on procède à l'update
            if (!businessResult.HasViolations())
            {
                // Only the outcome of the checks gates this step. The collection is passed through
                // as given.
                EffluentStockDalService effluentStockDalService = new EffluentStockDalService();
                EffluentStockFilter effluentStockFilter = new EffluentStockFilter();

                effluentStockDalService.UpdateEffluentStocks(effluentStockFilter, effluentStocks, businessResult);
            }
        }

        /// <summary>
        /// Permet de modifier la production calculée d'effluent stock
        /// </summary>
        /// <param name="effluentStockId">l'Id de l'effluent stock</param>
        /// <param name="calculatedProduction">la production</param>
        /// <param name="businessResult">résultats métier</param>
        public void UpdateCalculatedProduction(Guid effluentStockId, decimal calculatedProduction, out BusinessResult businessResult)
        {
            // The result was just created, so this check never returns early. Nothing else is
            // validated before the DAL call.
            businessResult = new BusinessResult();

            if (!businessResult.IsSuccess)
            {
                return;
            }

            EffluentStockDalService.UpdateCalculatedProduction(effluentStockId, calculatedProduction, businessResult);
        }

        /// <summary>
        /// Permet de modifier la production estimée d'effluent stock
        /// </summary>
        /// <param name="effluentStockId">l'Id de l'effluent stock</param>
        /// <param name="estimatedProduction">la production</param>
        /// <param name="businessResult">résultats métier</param>
        public void UpdateEstimatedProduction(Guid effluentStockId, decimal estimatedProduction, out BusinessResult businessResult)
        {
            // As for the calculated production: the new result is always a success, so the call
            // always goes through.
            businessResult = new BusinessResult();

            if (!businessResult.IsSuccess)
            {
                return;
            }

            EffluentStockDalService.UpdateEstimatedProduction(effluentStockId, estimatedProduction, businessResult);
        }

        /// <summary>
        /// Procédure de suppression d'EffluentStock
        /// </summary>
        /// <param name="effluentStockIds">Identifiants des EffluentStock</param>
        /// <param name="businessResult">businessResult</param>
        public void DeleteEffluentStocks(List<Guid> effluentStockIds, out BusinessResult businessResult)
        {
            //Premiers paramètres obligatoires non null
            ParameterHelper.CheckNullParameter(effluentStockIds, "effluentStockIds");

            //Instancier le businessResult
            businessResult = new BusinessResult();

            // No rule check runs here, such as use by livestock. Any blocking is left to the DAL
            // and to the database.
            EffluentStockFilter effluentStockFilter = new EffluentStockFilter();

            EffluentStockDalService dalService = new EffluentStockDalService();
            dalService.DeleteEffluentStocks(effluentStockFilter, effluentStockIds, null, businessResult);
        }

        /// <summary>
        /// Permet de récupérer le stock de l'année N-1 pour l'engrais
        /// </summary>
        /// <param name="fertilizerId">l'identifiant de l'engrais concerné</param>
        /// <param name="farmId">l'identifiant de l'exploitation concernée</param>
        /// <param name="harvestYearId">l'identifiant de l'année de récolte concernée</param>
        /// <param name="businessResult">résultats métier</param>
        /// <returns></returns>
        public decimal GetPreviousHarvestYearStock(Guid fertilizerId, Guid farmId, Guid harvestYearId, out BusinessResult businessResult)
        {
            // The value of the previous year comes from the DAL. Any failure is reported through
            // businessResult, not by an exception from this method.
            businessResult = new BusinessResult();

            return new EffluentStockDalService().GetPreviousHarvestYearStock(fertilizerId, farmId, harvestYearId, null, businessResult);
        }

        /// <summary>
        /// Permet de récupérer les totaux maitrisables et non maintrisables antant que quantité pour les engrais N-1, Entrée et Sortie pour une exploitation sur une année de récolte donnée
        ///  <param name="farmId">l'identifiant de l'exploitation concernée</param>
        /// <param name="harvestYearId">l'identifiant de l'année de récolte concernée</param>
        /// <param name="nTotalManageable">valeur en sortie du total maitrisables</param>
        /// <param name="nTotalNotManageable">valeur en sortie du total non maitrisables</param>
        /// <param name="businessResult">résultats métier</param>
        /// </summary>
        public void GetNTotalQuantity(Guid farmId, Guid harvestYearId, out decimal nTotalManageable, out decimal nTotalNotManageable, out BusinessResult businessResult)
        {
            // Both totals are out parameters filled by the DAL, so their values when
            // businessResult reports errors depend on that service.
            businessResult = new BusinessResult();

            new EffluentStockDalService().GetNTotalQuantity(farmId, harvestYearId, out nTotalManageable, out nTotalNotManageable, businessResult);
        }

        /// <summary>
        /// Permet de calculer les quantités des bons de livraison importés et exportés sur l'année de récolte pour la période de l'analyse de l'engrais
        /// </summary>
        /// <param name="farmId">id exploitation</param>
        /// <param name="harvestYearId">id de l'année de récolte</param>
        /// <param name="fertilizerId">id de l'engrais</param>
        /// <param name="importedQuantity">quantité importée</param>
        /// <param name="exportedQuantity">quantité exportée</param>
        /// <returns>résultats métier</returns>
        public BusinessResult GetFertilizerDeliveryNoteResume(Guid farmId, Guid harvestYearId, Guid fertilizerId, out decimal importedQuantity, out decimal exportedQuantity)
        {
            // This method returns its BusinessResult instead of using an out parameter, unlike the
            // other methods here.
            return EffluentStockDalService.GetFertilizerDeliveryNoteResume(farmId, harvestYearId, fertilizerId, out importedQuantity, out exportedQuantity, null);
        }
        #endregion
    }
}
