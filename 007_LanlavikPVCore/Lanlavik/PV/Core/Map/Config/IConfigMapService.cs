/*
 * Declares loading and updating of map configuration, deletion of map category settings, and
 * computing the next sheet and category order values. Results go through an out BusinessResult,
 * except in DeleteMapCategorySettings. That method takes a BusinessResult and a Connect from the
 * caller, so the caller also supplies the connection it works with.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// Contrat du service ConfigMapService
    /// </summary>
    public interface IConfigMapService
    {
        MapCollection LoadAllConfigMap(bool loadReferentielData, FilterBase configMapFilter, out BusinessResult businessResult);

        MapCategoryCollection LoadConfigMap(ConfigMapFilter configMapFilter, out BusinessResult businessResult);

        /// <summary>
        /// Updates the categories of one map, chosen by the int mapId, together with a
        /// ConfigMapFilter.
        /// </summary>
        void UpdateConfigMap(ConfigMapFilter configMapFilter, int mapId, MapCategoryCollection mapCategories, out BusinessResult businessResult);

        void DeleteMapCategorySettings(List<Guid> thirdIds, Connect connect, BusinessResult businessResult);

        /// <summary>
        /// Returns the next order as an int for a sheet within the given map category, while
        /// NextCategoryOrder does the same for categories within an int map id.
        /// </summary>
        int NextSheetOrder(Guid mapCategoryId, out BusinessResult businessResult);

        int NextCategoryOrder(int mapId, out BusinessResult businessResult);
    }
}
