/*
 * Loads the maintenance status lookup entries from the ILoadListService instance, passing the
 * filter through. The second LoadEntities overload calls the out-parameter overload and wraps its
 * entities and business result in a single BusinessResult. The loading kind is accepted by both
 * overloads but is not passed to the service. The static ContextDescription, with application
 * scope, is used to resolve instances of this provider.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data.Query;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.List;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Classe DataProvider pour le LookupEquipmentMaintenanceStatus
    /// </summary>
    public class LookupEquipmentMaintenanceStatusDataProvider : DataProviderBase<int, LookupEquipmentMaintenanceStatus, LookupEquipmentMaintenanceStatusFilter>
    {
        /// <summary>
        /// Chargement des LookupEquipmentMaintenanceStatus
        /// </summary>
        /// <param name="parameters">Filtre</param>
        /// <param name="loadingKind">Type de chargement</param>
        /// <param name="businessResult">Resultat</param>
        /// <returns>Enumerable de LookupEquipmentMaintenanceStatus</returns>
        protected override IEnumerable<LookupEquipmentMaintenanceStatus> LoadEntities(LookupEquipmentMaintenanceStatusFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The filter goes to the service unchanged, and the service fills businessResult
            // directly.
            return ServiceProviderHelper<ILoadListService>.Instance.LoadEquipmentMaintenanceStatus(parameters, out businessResult);
        }

        /// <summary>
        /// Chargement des LookupEquipmentMaintenanceStatus
        /// </summary>
        /// <param name="parameters">Filtre</param>
        /// <param name="loadingKind">Type de chargement</param>
        /// <returns>BusinessResult&lt; IEnumerable&lt; LookupEquipmentMaintenanceStatus &gt; &gt;.</returns>
        protected override BusinessResult<IEnumerable<LookupEquipmentMaintenanceStatus>> LoadEntities(LookupEquipmentMaintenanceStatusFilter parameters, LoadingKind loadingKind)
        {
            var loadResult = new BusinessResult<IEnumerable<LookupEquipmentMaintenanceStatus>>();
            // Reuses the out-parameter overload so that both overloads fetch through the same
            // service call.
            var entities = LoadEntities(parameters, loadingKind, out var businessResult);
            // Merges the service's businessResult into loadResult so that callers of this overload
            // receive the service's outcome.
            loadResult.Merge(businessResult);
            // Value is assigned without checking the merged result, so callers must inspect it
            // before trusting the entities.
            loadResult.Value = entities;

            return loadResult;
        }

        #region Etat du DataProvider

        /// <summary>
        /// Description du DataProvider
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupEquipmentMaintenanceStatusDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupEquipmentMaintenanceStatusDataProvider>(ObjectScope.Application);

        #endregion Etat du DataProvider
    }
}
