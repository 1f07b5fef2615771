using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;


namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// Base for per-entity synchronisation rules. Derived classes supply the message text. This
    /// base handles loading-mode handling around message building, warning reporting and existence
    /// checks on referenced data.
    /// </summary>
    public abstract class SyncRuleService<TEntity, TSyncMessageParameters>
        where TEntity : class
        where TSyncMessageParameters : SyncMessageParameters
    {
        //Dictionnaire de cache des lookupEntities
        private Dictionary<string, object> _lookupCaches = new Dictionary<string, object>();

        /// <summary>
        /// Indique si la PV est on mode synchronisation
        /// </summary>
        public bool IsSynchronizing => ServiceContextPV.Current != null && ServiceContextPV.Current.CallerKind == ServiceCallerKind.Synchronize;


        /// <summary>
        /// Calcule le message indiquant que la ligne comporte une erreur de synchronisation métier
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected abstract string GetSyncMessage(TEntity entity, TSyncMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult);


        /// <summary>
        /// Calcul du message de synchronisation
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="connect"></param>
        /// <returns></returns>
        public BusinessResult<string> GetSyncMessage(TEntity entity, TSyncMessageParameters syncMessageParameters, Connect connect)
        {
            BusinessResult<string> result = new BusinessResult<string>();

            // This only matters when a sync context exists. Otherwise it is never written back.
            LoadingMode loadingMode = LoadingMode.Simple;

            //Si la PV est en cours de synchronisation, on force SyncSqlQueryService.CurrentSyncContext.LoadingMode à LoadingMode.Simple, 
            //afin de ne pas générer d'erreur de synchronisation de type "Les lignes impactées par la synchronisation ne sont pas toutes chargées dans la PV/TP."
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                // The current mode is saved so the finally block can restore it. The override must
                // not leak into the rest of the synchronisation.
                loadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Simple;
            }

            try
            {
                // The derived method reports failures through the same result object, so a failure
                // there shows up in result.IsSuccess and not as an exception.
                result.Value = GetSyncMessage(entity, syncMessageParameters, connect, result);
            }
            finally
            {
                // The context is checked again at restore time. If it was cleared during the call,
                // there is nothing to restore.
                if (SyncSqlQueryService.CurrentSyncContext != null)
                {
                    SyncSqlQueryService.CurrentSyncContext.LoadingMode = loadingMode;
                }
            }

            return result;
        }


        /// <summary>
        /// Ajoute un message de synchronisation sur une ligne comportant une erreur de synchronisation métier
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void AddBusinessSyncMessage(TEntity entity, TSyncMessageParameters syncMessageParameters, Connect connect = null, BusinessResult businessResult = null)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            // ErrorKind is required because it classifies the warning that is added.
            ParameterHelper.CheckNullParameter(syncMessageParameters.ErrorKind, "SyncBusinessErrorKind");


            BusinessResult<string> messageResult = GetSyncMessage(entity, syncMessageParameters, connect);

            if (messageResult.IsSuccess)
            {
                // A successfully built message is reported as a warning, not an error, so a
                // reference to missing data does not fail businessResult.
                businessResult.AddWarning(() => entity, syncMessageParameters.ErrorKind, messageResult.Value);
            }
            else
            {
                // If building the message failed, that failure is merged into the caller's result
                // and no warning is added.
                businessResult.Merge(messageResult);
            }
        }

        /// <summary>
        /// Vérifie l'existence, en PV, des données référencées par les entités à synchroniser
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="selector"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="tableName"></param>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public BusinessResult CheckExistingData(List<TEntity> entities, Func<TEntity, Guid?> selector, TSyncMessageParameters syncMessageParameters, string tableName, string tableId)
        {
            BusinessResult result = new BusinessResult();

            // Uses the Synchronized data kind and a null connection.
            CheckExistingData(entities, selector, syncMessageParameters, tableName, tableId, DataKinds.Synchronized, null, result);

            return result;
        }

        /// <summary>
        /// Vérifie l'existence, en PV, des données référencées par les entités à synchroniser
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="selector"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="tableName"></param>
        /// <param name="tableId"></param>
        /// <param name="businessResult"></param>
        public void CheckExistingData(List<TEntity> entities, Func<TEntity, Guid?> selector, TSyncMessageParameters syncMessageParameters, string tableName, string tableId, BusinessResult businessResult)
        {
            CheckExistingData(entities, selector, syncMessageParameters, tableName, tableId, DataKinds.Synchronized, null, businessResult);
        }

        /// <summary>
        /// Vérifie l'existence, en PV, des données référencées par les entités à synchroniser
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="selector"></param>
        /// <param name="syncMessageParameters"></param>
        /// <param name="tableName"></param>
        /// <param name="tableId"></param>
        /// <param name="dataKinds"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public void CheckExistingData(List<TEntity> entities, Func<TEntity, Guid?> selector, TSyncMessageParameters syncMessageParameters, string tableName, string tableId, DataKinds dataKinds, Connect connect, BusinessResult businessResult)
        {
            List<TEntity> unexistingDataEntities;

            BusinessResult checkingResult = new BusinessResult();

            // The check is collected in its own result so that its failure can be merged as one
            // unit, instead of being mixed with per-entity warnings.
            unexistingDataEntities = new CommonRuleService().GetUnexistingDataEntities(entities, selector, tableName, tableId, dataKinds, connect, checkingResult);

            if (checkingResult.IsSuccess)
            {
                // One warning is added per entity whose referenced id was not found. An empty list
                // adds nothing.
                foreach (TEntity entity in unexistingDataEntities)
                {
                    AddBusinessSyncMessage(entity, syncMessageParameters, connect, businessResult);
                }
            }
            else
            {
                businessResult.Merge(checkingResult);
            }
        }


        /// <summary>
        /// Permet de récupérer le cache correspondant au type de lookup
        /// </summary>
        /// <typeparam name="TLookupEntity"></typeparam>
        /// <returns></returns>
        /// <summary>The check of <see cref="CheckExistingData(List{TEntity}, Func{TEntity, Guid?}, TSyncMessageParameters, string, string, DataKinds, Connect, BusinessResult)"/>
        /// on entities given as a type derived from (or equal to) the service's entity.</summary>
        public void CheckExistingData<TData>(List<TData> entities, Func<TData, Guid?> selector, TSyncMessageParameters syncMessageParameters, string tableName, string tableId, DataKinds dataKinds, Connect connect = null, BusinessResult businessResult = null)
            where TData : TEntity
        {
            ParameterHelper.CheckNullParameter(entities, "entities");
            ParameterHelper.CheckNullParameter(selector, "selector");
            CheckExistingData(entities.Cast<TEntity>().ToList(), entity => selector((TData)entity), syncMessageParameters, tableName, tableId, dataKinds, connect, businessResult);
        }

        /// <summary>The check of the 8-argument CheckExistingData under the names the document sync services give the
        /// arguments (documents, getIdFunction, fieldName, validationKind, result), on any sequence of entities.</summary>
        public void CheckExistingData(IEnumerable<TEntity> documents, Func<TEntity, Guid?> getIdFunction, TSyncMessageParameters syncMessageParameters, string tableName, string fieldName, DataKinds validationKind, BusinessResult result)
        {
            ParameterHelper.CheckNullParameter(documents, "documents");
            CheckExistingData(documents.ToList(), getIdFunction, syncMessageParameters, tableName, fieldName, validationKind, null, result);
        }

        /// <summary>The check of <see cref="CheckExistingData(List{TEntity}, Func{TEntity, Guid?}, TSyncMessageParameters, string, string, BusinessResult)"/>
        /// (synchronized data, no connection) under the names the plot sync rules give the arguments: the table
        /// (schemaName) and the column (columnName) the value of each plot must be found in.</summary>
        public void CheckExistingData(IEnumerable<TEntity> plots, Func<TEntity, Guid?> columnValueGetter, TSyncMessageParameters syncPlotMessageParameters, string schemaName, string columnName, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            CheckExistingData(plots.ToList(), columnValueGetter, syncPlotMessageParameters, schemaName, columnName, DataKinds.Synchronized, null, businessResult);
        }

        public Dictionary<Guid, TLookupEntity> GetLookupCache<TLookupEntity>() where TLookupEntity : LookupEntity
        {
            // Each call builds a new CommonRule, but the backing dictionary is this instance's, so
            // cached entries persist between calls.
            return new CommonRule().GetClassKeyDictionary<TLookupEntity>(_lookupCaches);
        }
    }
}
