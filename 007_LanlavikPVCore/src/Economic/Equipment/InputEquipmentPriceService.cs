using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    /// <summary>
    /// Service entry points. Loading opens its own connection; updates and retrievals pass a null
    /// connection to the data layer.
    /// </summary>
    public class InputEquipmentPriceService : ServiceBase, IInputEquipmentPriceService
    {
        /// <summary>
        /// Chargement de la liste des prix d'un matériel
        /// </summary>
        /// <param name="filter">filtres sélectionnés</param>
        public BusinessResult<EquipmentPriceCollection> LoadEquipmentPrices(EquipmentPriceFilter filter)
        {
            using (var connect = new Lanlavik.Progiciel.Data.Connect())
            {
                connect.Open();
                return EquipmentPriceDalService.LoadEquipmentPrices(filter, connect);
            }
        }

        /// <summary>
        /// Effectue les modifications sur les prix des matériels
        /// </summary>
        /// <param name="updated">Les modifications </param>
        /// <param name="isEverInReferenceUnitPrices">Indique si le prix d'origine (update) est déjà exprimé en unité de référence. Car le chargement est effectué sur une récolte de référence</param>
        public BusinessResult UpdateEquipmentPrices(EquipmentPriceCollection updated, bool isEverInReferenceUnitPrices)
        {
            ParameterHelper.CheckNullParameter(updated, nameof(updated));
            // The null connection leaves the connection handling to the data-access session.
            return EquipmentPriceDalService.UpdateEquipmentPrices(updated, isEverInReferenceUnitPrices, null);
        }

        /// <summary>
        /// Récupère les données de prix d'une récolte pour l'appliquer sur l'autre
        /// </summary>
        /// <param name="filter">filtres sélectionés</param>
        /// <param name="previousHarvestYearId">Identifiant de la récolte précédente</param>
        public BusinessResult RetrieveEquipmentPrices(EquipmentPriceFilter filter, Guid previousHarvestYearId)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            ParameterHelper.CheckNullParameter(previousHarvestYearId, nameof(previousHarvestYearId));
            // Only fills prices missing in the filter's harvest year; existing prices are left
            // unchanged.
            return EquipmentPriceDalService.RetrieveEquipmentPrices(filter, previousHarvestYearId, null);
        }
    }
}
