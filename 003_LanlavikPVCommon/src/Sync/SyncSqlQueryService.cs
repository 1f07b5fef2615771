using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.MWC;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// Operation de synchro
    /// </summary>
    public static class SyncSqlQueryService
    {
        #region Attributs

        /// <summary>
        /// Nom de l'identifiant du context de synchro dans le OperationContext
        /// </summary>
        private static string _currentSyncContextId = "SyncContext";

        #endregion

        /// <summary>
        /// Context de synchro
        /// </summary>
        public static SyncContext CurrentSyncContext
        {
            // Returns null when there is no operation context or no sync context stored under the
            // "SyncContext" key, so every caller that dereferences it must first be in a sync
            // operation.
            get
            {
                return ExtendedOperationContext.Current != null &&
                       ExtendedOperationContext.Current.IncomingMessageProperties.ContainsKey(_currentSyncContextId)
                           ? ExtendedOperationContext.Current.IncomingMessageProperties[_currentSyncContextId] as SyncContext
                           : null;
            }

            set
            {
                // Any existing entry is removed first, because adding a key already present in the
                // property dictionary would fail; assigning null therefore just clears the
                // context.
                if (ExtendedOperationContext.Current != null &&
                    ExtendedOperationContext.Current.IncomingMessageProperties.Keys.Contains(_currentSyncContextId))
                {
                    ExtendedOperationContext.Current.IncomingMessageProperties.Remove(_currentSyncContextId);
                }

                // The new context is stored only when an operation context exists; outside one,
                // the assignment is silently dropped.
                if (ExtendedOperationContext.Current != null && value != null)
                {
                    ExtendedOperationContext.Current.IncomingMessageProperties.Add(_currentSyncContextId, value);
                }
            }
        }

        /// <summary>
        /// Récupère s'il y a des éléments à synchroniser
        /// </summary>
        public static bool HasElementsToSynchronize
        {
            get
            {
                // GetSyncAction returns None when the context is null or in AllElements mode, so
                // the later dereferences of CurrentSyncContext only run with a context present.
                var syncAction = GetSyncAction();

                // A Create, Update or Delete pass has nothing to load once its last id is empty
                // (paging finished) or its Parameters turn that kind of change off. Null
                // Parameters count as allowing all three kinds.
                if (syncAction == SyncAction.None ||
                    (syncAction == SyncAction.Create && (
                         (string.IsNullOrEmpty(CurrentSyncContext.LastAddedEntityId)) ||
                        (CurrentSyncContext.Parameters != null && !CurrentSyncContext.Parameters.LoadAddedEntities))) ||
                    (syncAction == SyncAction.Update && (
                         (string.IsNullOrEmpty(CurrentSyncContext.LastUpdatedEntityId)) ||
                        (CurrentSyncContext.Parameters != null && !CurrentSyncContext.Parameters.LoadUpdatedEntities))) ||
                    (syncAction == SyncAction.Delete && (
                         (string.IsNullOrEmpty(CurrentSyncContext.LastDeletedEntityId)) ||
                        (CurrentSyncContext.Parameters != null && !CurrentSyncContext.Parameters.LoadDeletedEntities))))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Est-ce la dernière requete à faire
        /// </summary>
        public static bool IsLastUpdate
        {
            get
            {
                // The sync is on its last query only when all three paging cursors (added,
                // updated, deleted) are empty.
                if (
                            string.IsNullOrEmpty(CurrentSyncContext.LastAddedEntityId) &&
                            string.IsNullOrEmpty(CurrentSyncContext.LastUpdatedEntityId) &&
                            string.IsNullOrEmpty(CurrentSyncContext.LastDeletedEntityId))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Identique à ConnectBaseSql car les sections critiques doivent pouvoir être facilement partagées sur chaque poste
        /// </summary>
        public static string ContextIdSeparator
        {
            // Used to build context ids shaped as "guid_domainId"; see GetContextId.
            get { return "_"; }
        }

        /// <summary>
        /// Recupère le dernier Id de l'entité en cours en fonction du splittingKeyType
        /// </summary>
        public static string CurrentLastEntityId
        {
            get
            {
                // Picks the paging cursor that belongs to the current action.
                var syncAction = GetSyncAction();
                switch (syncAction)
                {
                    case SyncAction.Create:
                        return CurrentSyncContext.LastAddedEntityId;
                    case SyncAction.Update:
                        return CurrentSyncContext.LastUpdatedEntityId;
                    case SyncAction.Delete:
                        return CurrentSyncContext.LastDeletedEntityId;
                }

                // Cas où l'on charge plusieurs entités à la fois, dans le but de réaliser des analyses et éventuellement de tout réinitialiser
                return SyncEnumHelper.GetSplittingKeyDefaultValue(CurrentSyncContext.SyncConcept, syncAction);
            }
            set
            {
                // Writes go to the cursor of the current action; with None the value is dropped,
                // so clearing the cursor in AllElements mode has no effect.
                SyncAction syncAction = GetSyncAction();
                switch (syncAction)
                {
                    case SyncAction.Create:
                        CurrentSyncContext.LastAddedEntityId = value;
                        return;
                    case SyncAction.Update:
                        CurrentSyncContext.LastUpdatedEntityId = value;
                        return;
                    case SyncAction.Delete:
                        CurrentSyncContext.LastDeletedEntityId = value;
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// A t-on plusieurs PK ?
        /// </summary>
        public static bool HasMultiPrimaryKeys
        {
            get
            {
                // True only for a listed concept whose single table has more than one primary key
                // column besides DomainId. Example: keys DomainId, TierId and LieuId leave two, so
                // paging switches to the change table's order field.
                if (IsMultiKeyConcept(CurrentSyncContext))
                    if (((List<Common.Database.TableDescription>)CurrentSyncContext.TableDescriptions)?.Count == 1
                        && CurrentSyncContext.TableDescriptions[0].Columns?.Where(item => item.IsPrimaryKey).Where(item => item.ColumnName != "DomainId").Count() > 1)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Concepts whose tables may have composite keys. Some values are listed twice, which does
        /// not change the result.
        /// </summary>
        private static bool IsMultiKeyConcept(SyncContext context)
        {
            return context != null
                && (context.SyncConcept == SyncConcept.TiTierPrincipal
                || context.SyncConcept == SyncConcept.TiTierLieu
                || context.SyncConcept == SyncConcept.TiCptComptable
                || context.SyncConcept == SyncConcept.TiGrpCentreCout
                || context.SyncConcept == SyncConcept.TiAdresse
                || context.SyncConcept == SyncConcept.TiCoordonnees
                || context.SyncConcept == SyncConcept.FaPrixUnitaireArticle
                || context.SyncConcept == SyncConcept.FaGamme
                || context.SyncConcept == SyncConcept.FaCategorie
                || context.SyncConcept == SyncConcept.FaArtGren
                || context.SyncConcept == SyncConcept.FaGrilleTaux
                || context.SyncConcept == SyncConcept.TiAutorisationsSalesCoordonnees
                || context.SyncConcept == SyncConcept.FaArticleCodeBarre
                || context.SyncConcept == SyncConcept.TiGrpOperationTiers
                || context.SyncConcept == SyncConcept.TiOperationTiers
                || context.SyncConcept == SyncConcept.TiAutrePersonneContact
                || context.SyncConcept == SyncConcept.TiArtFouColTar
                || context.SyncConcept == SyncConcept.FaArticleCodeBarre
                || context.SyncConcept == SyncConcept.FaPrixUnitaireArticle
                || context.SyncConcept == SyncConcept.FaCategorie
                || context.SyncConcept == SyncConcept.FaArticle
                || context.SyncConcept == SyncConcept.FaGrilleTaux);
        }

        #region SqlQuery



        /// <summary>
        /// Ajout les contraintes de recupération des enregistrement modifiés sur une query.
        /// </summary>
        /// <param name="command">la commande Sql</param>
        /// <param name="tableName">Table SQL de l'entité à recupérer</param>
        /// <param name="tableAliasName">Alias sur la table SQL de l'entité à recupérer</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à recupérer</param>
        /// <param name="threshold">Le nombre d'élement render par requête</param>
        public static void AddSyncQueryParts(DataAccessCommand command, string tableName, string tableAliasName, string tableIdName, int? threshold)
        {
            // The query is rewritten before the parameters are added, because the rewritten text
            // is what refers to @DomainId, @PackageId and @LastId.
            command.CommandText = AddSyncQueryParts(command.CommandText, tableName, tableAliasName, tableIdName, threshold);
            // A 1200-second timeout is applied when the context asks for an optimized threshold,
            // since those pages can be larger.
            if (CurrentSyncContext.OptimizeThreshold)
                command.TimeOut = 1200;

            AddSyncParameters(command);
        }

        /// <summary>
        /// Ajout les parties relatives à la synchro dans une requête SQL
        /// </summary>
        /// <param name="query">Requete à formater</param>
        /// <param name="tableName">Table SQL de l'entité à recupérer</param>
        /// <param name="tableAliasName">Alias sur la table SQL de l'entité à recupérer</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à recupérer</param>
        /// <param name="threshold">Le nombre d'élement render par requête</param>
        /// <returns>Requete formatée</returns>
        private static string AddSyncQueryParts(string query, string tableName, string tableAliasName, string tableIdName, int? threshold)
        {
            //Ajout des informations du context de synchro
            query = SelectSyncFields(query, tableName, tableIdName);
            // Order of rewriting: select list, then threshold, then change-table join and filter,
            // then the leading comment. The join step looks for the @FROM, @WHERE and @ORDER BY
            // markers left by the earlier steps.
            query = SqlQueryService.ManageThreshold(query, threshold);
            query = JoinChangeTable(query, tableName, tableAliasName, tableIdName);
            query = CommentQuery(query);
            return query;
        }

        /// <summary>
        /// Ajout les paramètres relatives à la synchro dans une requête SQL
        /// </summary>
        /// <param name="command">Commande à formater</param>
        public static void AddSyncParameters(DataAccessCommand command)
        {
            // Composite-key tables always page by the numeric order field, whatever the concept
            // declares for the action.
            var splittingKeyType = HasMultiPrimaryKeys ? SplittingKeyType.ByDateStamp : CurrentSyncContext.SyncConcept.GetSplittingKeyTypeValue(CurrentSyncContext.SyncAction);

            // Parametre DomainId
            if (command.Parameters.Contains("@DomainId"))
            {
                // Any @DomainId already on the command is removed so the sync domain value
                // replaces it instead of being added twice.
                command.Parameters.Remove(command.Parameters["@DomainId"]);
            }

            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

            // Paramètre PackageId
            command.SetParam("@PackageId", CurrentSyncContext.PackageId);

            // Type de clé de découpe
            switch (splittingKeyType)
            {
                case SplittingKeyType.ByGuid:
                    // An empty cursor binds a null @LastId; a non-empty one must parse as a Guid
                    // or the constructor throws.
                    command.SetParam("@LastId", string.IsNullOrEmpty(CurrentLastEntityId)
                                             ? null
                                             : (Guid?)new Guid(CurrentLastEntityId));
                    break;
                case SplittingKeyType.ByDateStamp:
                    // The cursor is parsed as a 64-bit integer with the invariant culture,
                    // matching how SaveLastEntityId wrote it with ToString.
                    command.SetParam("@LastId", string.IsNullOrEmpty(CurrentLastEntityId)
                                             ? null
                                             : (double?)Convert.ToInt64(CurrentLastEntityId, CultureInfo.InvariantCulture));
                    break;
                case SplittingKeyType.ByGuidAndDateStamp:
                    command.SetParam("@LastId", CurrentLastEntityId);
                    break;
            }

            //consomation du LastId 
            CurrentLastEntityId = null;
        }

        #endregion

        #region Context sql

        /// <summary>
        /// Déclaration du context de synchronisation
        /// </summary>
        public static string ContextDeclare => " DECLARE @originator_id varbinary(128); ";

        /// <summary>
        /// Préfixe de la requête sql :
        /// l'Id du context et le ChangeTracking
        /// sur le "With" doit être ajouté manuellement
        /// </summary>
        /// <param name="contextIdSuffix">Contexte de l'appareil : domaine applicatif ou numéro de site</param>
        /// <returns>texte sql de préfixe</returns>
        public static string GetContextSetAndWith(string contextIdSuffix = null)
        {
            // SQL Server change tracking records @originator_id as the context of the next DML
            // statement, which lets the sync tell changes it wrote from changes made by
            // applications. WITH CHANGE_TRACKING_CONTEXT has to come directly before that
            // statement, so the command text is appended right after this.
            return string.Format(CultureInfo.InvariantCulture, @"
SET @originator_id = CAST(@ContextId{0} AS varbinary(128));
WITH CHANGE_TRACKING_CONTEXT (@originator_id) ", contextIdSuffix);
        }

        /// <summary>
        /// Utilise le context de connexion dans la requête
        /// </summary>
        /// <param name="querySyncConcept">Concept de la requête</param>
        /// <param name="command">L'objet requete</param>
        public static void UseContextInQuery(SyncConcept querySyncConcept, DataAccessCommand command)
        {
            // The context id is bound as @ContextId with no suffix, matching the empty suffix
            // AddContextQuery passes.
            ParameterHelper.CheckNullParameter(command, "command");

            AddContextQuery(command);
            AddContextParameter(querySyncConcept, command);
        }

        /// <summary>
        /// Utilise le context de connexion dans la requête
        /// </summary>
        /// <param name="syncConcept">Concept de la requête</param>
        /// <param name="command">L'objet requete</param>
        public static void UseContextInQueryWithLanlavikDomainId(SyncConcept syncConcept, DataAccessCommand command)
        {
            // Same as UseContextInQuery, but the context id carries the domain from
            // GetLanlavikDomainId rather than the current domain.
            ParameterHelper.CheckNullParameter(command, "command");

            AddContextQuery(command);
            command.SetParam("@ContextId", GetCurrentContextId(syncConcept, SqlQueryService.GetLanlavikDomainId()));
        }

        /// <summary>
        /// Ajoute le context de connexion à la requête
        /// </summary>
        /// <param name="command">La requete</param>
        public static void AddContextQuery(DataAccessCommand command)
        {
            // Same 1200-second timeout rule as AddSyncQueryParts.
            if (CurrentSyncContext != null && CurrentSyncContext.OptimizeThreshold)
                command.TimeOut = 1200;

            // The declaration and context clause go in front of the existing text, so that text
            // must begin with the insert, update or delete the context applies to. Calling this
            // twice on one command declares the variable twice.
            command.CommandText = ContextDeclare + GetContextSetAndWith(string.Empty) + command.CommandText;
        }

        /// <summary>
        /// Ajout du paramètre nécessaire à la requête sql
        /// </summary>
        /// <param name="syncConcept">Concept de la requête</param>
        /// <param name="cmd">Objet requête</param>
        public static void AddContextParameter(SyncConcept syncConcept, DataAccessCommand cmd)
        {
            // Binds the "guid_domainId" context id that the prefix casts to varbinary(128).
            cmd.SetParam(
                "@ContextId", 
                GetCurrentContextId(syncConcept, SqlQueryService.GetCurrentDomainId(true)));
        }

        /// <summary>
        /// Ajout du paramètre nécessaire à la requête sql
        /// </summary>
        /// <param name="syncConcept">Concept de la requête</param>
        /// <param name="cmd">Objet requête</param>
        public static void AddContextParameter(SyncConcept syncConcept, SqlCommand cmd)
        {
            cmd.Parameters.Add(
                SqlQueryService.CreateStringParameter(
                    "@ContextId",
                    GetCurrentContextId(syncConcept, SqlQueryService.GetCurrentDomainId(true))));
        }

        /// <summary>
        /// Ajuste l'enregistrement pour prendre en charge le context de synchro,
        /// pour dissocier les modifications des applications
        /// et celles provenant des postes.
        /// </summary>
        /// <param name="querySyncConcept">Concept de la requête</param>
        /// <param name="tableName">Table concernée</param>
        /// <param name="keyColumns">Clefs sur la table</param>
        /// <param name="connect">Objet connexion pour executer les requetes</param>
        /// <returns></returns>
        public static BusinessResult<int> LockRecordWithSyncContext(
            SyncConcept querySyncConcept,
            string tableName,
            List<TableKeyColumn> keyColumns,
            ConnectBase connect)
        {
            // Throws on null arguments. An empty key list is not an error; nothing runs and the
            // result keeps its default value.
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");
            ParameterHelper.CheckNullParameter(connect, "connect");

            // Trimmed because the name is put into generated SQL text.
            tableName = tableName.Trim();

            var result = new BusinessResult<int>();

            if (keyColumns.Count >= 1)
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
                {
                    using (var command = new CommonDalService().GetLockRecordCommand(tableName, keyColumns, session))
                    {
                        // Runs only if building the command raised no violations and returned a
                        // command.
                        if (!result.HasViolations() && command != null)
                        {
                            UseContextInQuery(querySyncConcept, command);
                            result.Value = command.ExecuteNonQuery().CommandResult;
                        }
                    }

                    // The session is completed only without violations; otherwise it is left
                    // uncompleted so its work is not kept.
                    if (!result.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        #endregion

        #region Entity Columns

        /// <summary>
        /// Selectionne les champs pour la synchro
        /// </summary>
        /// <param name="query">Requête en cours</param>
        /// <param name="tableName">Table sur laquelle faire le jointure de synchro</param>
        /// <param name="tableIdName">Clef primaire</param>
        /// <returns>requete trié</returns>
        public static string SelectSyncFields(string query, string tableName, string tableIdName)
        {
            ParameterHelper.CheckNullParameter(query, "query");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableIdName, "tableIdName");

            var syncAction = GetSyncAction();

            // With nothing to load, the query becomes an empty select that keeps the @FROM marker
            // for the later rewrite steps. The cursor is cleared so paging for this action ends.
            if (!HasElementsToSynchronize)
            {
                query = $"@SELECT TOP 0 * @FROM {tableName}";
                CurrentLastEntityId = null;
            }
            else if (syncAction == SyncAction.Delete)
            {
                // Deleted rows no longer exist in the base table, so deletes read their keys
                // straight from the temporary change table, aliased CT.
                if (HasMultiPrimaryKeys)
                    query = string.Format(CultureInfo.InvariantCulture, @"@SELECT {1} @FROM {0} AS CT ", GetTempCTTable(CurrentSyncContext), SqlQueryService.GetSeparatedIdsQuery(
                        CurrentSyncContext.TableDescriptions[0].Columns.Where(item => item.IsPrimaryKey).Select(item => item.ColumnName)
                        , "CT"
                        , false) + ", CT." + SqlQueryService.SyncOrderIdField);
                else
                    query = string.Format(CultureInfo.InvariantCulture, @"@SELECT CT.{1} @FROM {0} AS CT ", GetTempCTTable(CurrentSyncContext), tableIdName);
            }
            else if (HasMultiPrimaryKeys && query.Contains("@FROM"))
            {
                // The order field is added to the select list so composite-key pages can be
                // continued from the last order value read.
                query = query.Replace("@FROM", string.Format(CultureInfo.InvariantCulture, ", CT.{0} @FROM", SqlQueryService.SyncOrderIdField));
            }

            return query;
        }

        #endregion

        #region Table Column

        /// <summary>
        /// Joint la table ChangeTable sur un requete SQL
        /// </summary>
        /// <param name="query">Requête en cours</param>
        /// <param name="tableName">Table sur laquelle faire le jointure de synchro</param>
        /// <param name="tableAliasName">alias de la Table</param>
        /// <param name="tableIdName">Clef primaire</param>
        /// <returns>requete jointé et trié</returns>
        private static string JoinChangeTable(string query, string tableName, string tableAliasName, string tableIdName)
        {
            ParameterHelper.CheckNullParameter(query, "query");
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(tableIdName, "tableIdName");
            // Without an alias, the table name is used to qualify columns.
            if (string.IsNullOrEmpty(tableAliasName)) tableAliasName = tableName;

            var syncAction = GetSyncAction();
            string whereChangeTable = string.Empty;

            // With nothing to load, the query from SelectSyncFields (TOP 0) is returned without a
            // join or filter.
            if (!HasElementsToSynchronize)
                return query;
            //la requête est modifiée même pour le context null pour le count des fichiers de split

            whereChangeTable += GetJoinChangeTableQueryPart(tableName, tableAliasName, tableIdName);
            // The last argument true adds the "> @LastId" condition, which makes the query return
            // the next page after the cursor.
            whereChangeTable += GetWhereChangeTableQueryPart(tableName, tableAliasName, tableIdName, true);

            if (CurrentSyncContext != null && !string.IsNullOrEmpty(query))
            {
                // All semicolons are removed so clauses can be appended; one semicolon is added
                // back at the end. A literal semicolon inside the query would be removed as well.
                query = query.Replace(";", "");

                // Delete queries read from the change table itself, so ordering and columns use
                // the CT alias.
                if (syncAction == SyncAction.Delete)
                {
                    //cas de la suppression : on récupère le domainId et id directement de ChangeTable
                    tableAliasName = "CT";
                } 

                if (string.IsNullOrEmpty(tableAliasName))
                    tableAliasName = tableName;

                string orderPart = string.Empty;
                // Pages must be sorted ascending on the same column that is compared with @LastId,
                // or SaveLastEntityId would save the wrong cursor.
                if (HasMultiPrimaryKeys)
                    orderPart = string.Format(CultureInfo.InvariantCulture, " @ORDER BY CT.{0} ASC ", SqlQueryService.SyncOrderIdField);
                else
                    orderPart = string.Format(CultureInfo.InvariantCulture, " @ORDER BY {0}.{1} ASC ", tableAliasName, tableIdName);

                // An existing @WHERE marker is replaced by the change-table join and filter
                // followed by AND, so the original conditions become extra terms after them.
                if (query.Contains("@WHERE"))
                {
                    query = query.Replace("@WHERE", whereChangeTable + " AND ");
                    // The sync order is appended only when the query has no ORDER BY of its own.
                    if (!query.Contains("ORDER BY"))
                        query += orderPart;
                }
                else
                {
                    // Without @WHERE, the join and filter are put where @ORDER BY was, or appended
                    // at the end when there is no such marker.
                    if (query.Contains("@ORDER BY"))
                        query = query.Replace("@ORDER BY", whereChangeTable + orderPart);
                    else
                        query += whereChangeTable + orderPart;
                }

                query += ";";
            }

            return query;
        }

        /// <summary>
        /// Partie de requete pour le where d'une jointure de la table change tracking sur une table
        /// </summary>
        /// <param name="tableName">Table sur laquelle faire le jointure de synchro</param>
        /// <param name="tableAliasName">Alias de la table</param>
        /// <param name="tableIdName">Clef primaire</param>
        /// <returns>requete sql</returns>
        public static string GetJoinChangeTableQueryPart(string tableName, string tableAliasName = null, string tableIdName = "Id")
        {
            ParameterHelper.CheckNullParameter(tableName, tableName);
            ParameterHelper.CheckNullParameter(tableIdName, tableIdName);
            if (string.IsNullOrEmpty(tableAliasName)) tableAliasName = tableName;

            string joinChangeTable = string.Empty;

            // Deletes already select from the change table, so no join is needed; with nothing to
            // load the join is skipped too.
            if (GetSyncAction() == SyncAction.Delete || !HasElementsToSynchronize)
            {
                //cas de la suppression : on inclue les clefs dans ChangeTable
                joinChangeTable = string.Empty;
            }
            else if (HasMultiPrimaryKeys)
            {
                var appendLine = new System.Text.StringBuilder();
                // Composite keys join on DomainId plus every other key column.
                foreach (var colname in CurrentSyncContext.TableDescriptions[0].Columns.Where(item => item.IsPrimaryKey).Where(item => item.ColumnName != "DomainId").Select(item => item.ColumnName))
                {
                    appendLine.AppendLine(
                        string.Format(CultureInfo.InvariantCulture, " AND CT.{0} = {1}.{0} ", colname
                        , tableAliasName));
                }
                joinChangeTable = string.Format(
                    CultureInfo.InvariantCulture,
                    " INNER JOIN {0} AS CT ON (CT.DomainId = {1}.DomainId {2}) ",
                    GetTempCTTable(CurrentSyncContext),
                    tableAliasName,
                    appendLine);
            }
            else
            {
                // Single-key tables join the change table on the id column and DomainId.
                joinChangeTable = string.Format(
                    CultureInfo.InvariantCulture,
                    " INNER JOIN {0} AS CT ON (CT.{2} = {1}.{2} AND CT.DomainId = {1}.DomainId) ",
                    GetTempCTTable(CurrentSyncContext), 
                    tableAliasName,
                    tableIdName);
            }

            return joinChangeTable;
        }

        /// <summary>
        /// Partie de requete pour le where d'une jointure de la table change tracking sur une table
        /// </summary>
        /// <param name="tableName">Table sur laquelle faire le jointure de synchro</param>
        /// <param name="tableAliasName">Alias de la table</param>
        /// <param name="tableIdName">Clef primaire</param>
        /// <param name="manageLastId">Gestion du Last ID</param>
        /// <returns>requete sql</returns>
        public static string GetWhereChangeTableQueryPart(
            string tableName,
            string tableAliasName,
            string tableIdName,
            bool manageLastId)
        {
            ParameterHelper.CheckNullParameter(tableName, tableName);
            ParameterHelper.CheckNullParameter(tableIdName, tableIdName);
            if (string.IsNullOrEmpty(tableAliasName)) tableAliasName = tableName;

            var syncAction = GetSyncAction();
            var whereChangeTable = string.Empty;
            // Only Create uses the creation version; every other action uses the change version.
            var versionField = "SYS_CHANGE_VERSION"; // Tout est modification sauf la création
            if (syncAction == SyncAction.Create)
                versionField = "SYS_CHANGE_CREATION_VERSION";

            //la requête est modifiée même pour le context null pour le count des fichiers de split
            if (!HasElementsToSynchronize)
                return whereChangeTable;

            // Restricts to the current domain and package; the @WHERE marker is kept so
            // JoinChangeTable can place the clause.
            whereChangeTable += @" @WHERE CT.DomainId = @DomainId
                                AND CT.PackageId = @PackageId
                                ";
            if (manageLastId)
                whereChangeTable += HasMultiPrimaryKeys ? string.Format(CultureInfo.InvariantCulture, " AND CT.{0} > @LastId", SqlQueryService.SyncOrderIdField) : " AND CT.{2} > @LastId";

            // Placeholders are {0} table, {1} alias, {2} id column and {3} version column.
            whereChangeTable = string.Format(CultureInfo.InvariantCulture, whereChangeTable, tableName, tableAliasName, tableIdName, versionField);
            return whereChangeTable;
        }

        #endregion

        #region Control Check

        /// <summary>
        /// Vérification que le paramètre est bien nul
        /// </summary>
        /// <param name="isSynchronizing">Indique si l'on est lors d'une synchro</param>
        public static void CheckSyncNullParameter(bool isSynchronizing)
        {
            var syncContext = "CurrentSyncContext";
            // During a sync a context is required. Outside a sync, a context is allowed only in
            // AllElements mode; any other mode throws.
            if (isSynchronizing)
                ParameterHelper.CheckNullParameter(CurrentSyncContext, syncContext);
            else if (CurrentSyncContext != null && CurrentSyncContext.LoadingMode != LoadingMode.AllElements)
            {
                throw new Exception(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NotNullParameterError"), new[] { syncContext }));
            }
        }

        /// <summary>
        /// Calcul d'un optimisation possible du threshold.
        /// </summary>
        /// <param name="threshold">Le seuil à optimiser</param>
        /// <returns>Le seuil optimisé</returns>
        public static int GetComputedThreshold(int threshold)
        {
            SyncAction syncAction = GetSyncAction();
            const int OptimizedThreshold = 15000;

            int computedThreshold = 0;
            // Le nombre de lastId encore utilisés
            int nonNullLastId =
                new List<string> 
                {
                    CurrentSyncContext.LastAddedEntityId,
                    CurrentSyncContext.LastUpdatedEntityId,
                    CurrentSyncContext.LastDeletedEntityId
                }.Count(item => !string.IsNullOrEmpty(item));

            if (nonNullLastId != 0)
            {
                // Pour les suppressions, on est presque sûr d'obtenir très peu de résultats,
                // donc on optimise le seuil
                computedThreshold = threshold / nonNullLastId;
                // A pass with only deletions left gets a fixed 15000 rows per page.
                if (CurrentSyncContext.OptimizeThreshold && syncAction == SyncAction.Delete)
                {
                    // Pour une suppression uniquement, on est presque sûr qu'avec 15000 il n'y aura pas de timeout
                    if (nonNullLastId == 1 && !string.IsNullOrEmpty(CurrentSyncContext.LastDeletedEntityId))
                    {
                        computedThreshold = OptimizedThreshold;
                    }
                    
                    // Dans le cas dune requête qui mélange de la suppression et autre chose,
                    // on augmente un peu !
                    if (nonNullLastId != 1 && !string.IsNullOrEmpty(CurrentSyncContext.LastDeletedEntityId))
                    {
                        // Integer arithmetic: with threshold 3000, 15000 / 3000 = 5, so 1500
                        // becomes 7500. A threshold above 15000 makes the factor 0, and this page
                        // size then becomes 0.
                        computedThreshold *= OptimizedThreshold / threshold;
                    }
                }
            }
            else
            {
                // Cas où l'on charge plusieurs entités à la fois, dans le but de réaliser des analyses
                // et éventuellement de tout réinitialiser
                computedThreshold = 0;
            }

            return computedThreshold;
        }

        /// <summary>
        /// Récupérer le SyncAction courant
        /// </summary>
        /// <returns>le SyncAction</returns>
        public static SyncAction GetSyncAction()
        {
            // AllElements mode ignores the action, so none of the paging or change-table rewriting
            // applies.
            if (CurrentSyncContext == null || CurrentSyncContext.LoadingMode == LoadingMode.AllElements)
                return SyncAction.None;
            return CurrentSyncContext.SyncAction;
        }

        /// <summary>
        /// Récupère l'Id de l'entité dans le résultat de la synchronisation
        /// </summary>
        /// <param name="dataReader">Résultat de DataReader</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à récupérer</param>
        /// <returns>Valeur de l'Id</returns>
        public static Guid GetEntityId(this DataAccessReaderResult dataReader, string tableIdName)
        {
            return GetEntityId<Guid>(dataReader, tableIdName);
        }

        /// <summary>
        /// Récupère l'Id de l'entité dans le résultat de la synchronisation
        /// </summary>
        /// <typeparam name="TValue">Type de la valeur retournée</typeparam>
        /// <param name="dataReader">Résultat de DataReader</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à récupérer</param>
        /// <returns>Valeur d'Id</returns>
        public static TValue GetEntityId<TValue>(this DataAccessReaderResult dataReader, string tableIdName)
            where TValue : struct
        {
            ParameterHelper.CheckNullParameter(dataReader, "dataReader");
            ParameterHelper.CheckNullParameter(tableIdName, "tableIdName");

            return dataReader.GetValue<TValue>(tableIdName);
        }

        /// <summary>
        /// Récupère l'Id de l'entité dans le résultat de la synchronisation
        /// </summary>
        /// <typeparam name="TValue">Type de la valeur retournée</typeparam>
        /// <param name="dataReader">Résultat de DataReader</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à récupérer</param>
        /// <returns>Valeur d'Id</returns>
        public static TValue GetEntityId<TValue>(this SqlDataReader dataReader, string tableIdName)
            where TValue : struct
        {
            ParameterHelper.CheckNullParameter(dataReader, "dataReader");
            ParameterHelper.CheckNullParameter(tableIdName, "tableIdName");

            TValue value = default(TValue);
            try
            {
                // Delete queries for composite keys may not return a column with the given name,
                // so that case falls back to the table's first primary key column.
                value = dataReader.GetValue<TValue>(tableIdName);
            }
            catch (IndexOutOfRangeException)
            {
                // The fallback applies only to a delete with exactly one table description; any
                // other missing column is rethrown.
                if (CurrentSyncContext != null && CurrentSyncContext.SyncAction == SyncAction.Delete && CurrentSyncContext.TableDescriptions != null && CurrentSyncContext.TableDescriptions.Count() == 1)
                    value = dataReader.GetValue<TValue>(CurrentSyncContext.TableDescriptions[0].Columns.First(item => item.IsPrimaryKey).ColumnName);
                else
                    throw;
            }
            return value;
        }

        /// <summary>
        /// Recupere le Context Id depuis le context de synchro
        /// </summary>
        /// <param name="syncConcept">Concept de synchro</param>
        /// <param name="currentDomainId">Domain Id</param>
        /// <returns></returns>
        private static string GetCurrentContextId(SyncConcept syncConcept, int currentDomainId)
        {
            Guid contextid;

            // Without a sync context the write is treated as coming from an application, so the
            // context guid is all zeros.
            if (CurrentSyncContext == null)
            {
                //sync context null : update directe sur le domaine principal du client 
                //=> on considère comme une app
                contextid = Guid.Empty;
            }
            else
            {
                // Writes for the concept being synced carry the full context guid.
                if (syncConcept == CurrentSyncContext.SyncConcept)
                {
                    //sync context renseigné pour le concept spécifié
                    contextid = CurrentSyncContext.ContextId;
                }
                else
                {
                    //sync context renseigné pour un autre concept du même site (consommation création code barres par exemple)
                    contextid = new Guid(CurrentSyncContext.ContextId.ToString().Substring(0, 8) + "-0000-0000-0000-000000000000");
                }
            }

            return GetContextId(contextid, currentDomainId);
        }

        /// <summary>
        /// Récupère l'Id de contexte de synchro
        /// </summary>
        /// <param name="contextId">Guid du contexte de synchro</param>
        /// <param name="domainId">Id du domain</param>
        /// <returns>Id de contexte de synchro</returns>
        public static string GetContextId(Guid contextId, int domainId)
        {
            //Identique à ConnectBaseSql car les sections critiques doivent pouvoir être facilement partagées sur chaque poste
            string temp = "{0}" + ContextIdSeparator + "{1}";
            // Example: an all-zero guid with domain 12 gives
            // "00000000-0000-0000-0000-000000000000_12".
            return string.Format(CultureInfo.InvariantCulture, temp, contextId.ToString(), domainId);
        }

        /// <summary>
        /// Gen LastId de la page de split
        /// </summary>
        /// <typeparam name="TType">type de la liste</typeparam>
        /// <param name="splittingKeys">liste de clefs de découpe</param>
        /// <param name="threshold">nombre max de retour de la requête</param>
        public static void SaveLastEntityId<TType>(this List<TType> splittingKeys, int threshold)
        {
            ParameterHelper.CheckNullParameter(splittingKeys, "splittingKeys");

            // A page shorter than the threshold is the last one, so the cursor is cleared.
            // Example: threshold 500 and 500 keys saves the last key; 499 keys ends paging. The
            // list must be in the query's ascending order.
            if (splittingKeys.Count == 0 || splittingKeys.Count < threshold)
                CurrentLastEntityId = null;
            else
                CurrentLastEntityId = splittingKeys.Last().ToString();
        }

        /// <summary>
        /// Gen LastId de la page de split
        /// </summary>
        /// <typeparam name="TEntity">type de l'entité</typeparam>
        /// <typeparam name="TType">type de l'id de clef de découpe</typeparam>
        /// <param name="entities">liste de loabel</param>
        /// <param name="idSelector">selecteur</param>
        /// <param name="threshold">nombre max de retour de la requête</param>
        public static void SaveLastEntityId<TEntity, TType>(this List<TEntity> entities, Func<TEntity, TType> idSelector, int threshold) where TEntity : class where TType : struct
        {
            ParameterHelper.CheckNullParameter(entities, "entities");
            // Extracts the splitting keys in list order and applies the same rule.
            SaveLastEntityId<TType>(entities.Select(idSelector).ToList(), threshold);
        }
        #endregion

        #region CT declaration


        /// <summary>
        /// Recupère le nom de la table temporaire contenant les CT
        /// </summary>
        /// <param name="syncContext">context de synchro</param>
        /// <param name="syncAction">action à traiter</param>
        /// <returns>nom de la table temporaire</returns>
        public static string GetTempCTTable(SyncContext syncContext, SyncAction syncAction)
        {
            return GetTempCTTable(syncContext.SyncConcept, syncAction, syncContext.TempId);
        }

        /// <summary>
        /// Recupère le nom de la table temporaire contenant les CT
        /// </summary>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="syncAction">action à traiter</param>
        /// <param name="tempId">temp id</param>
        /// <returns>nom de la table temporaire</returns>
        public static string GetTempCTTable(SyncConcept syncConcept, SyncAction syncAction, Guid tempId)
        {
            // Example: tempdb..[CT_FaArticle_Update_<tempId>]. Concept, action and tempId keep
            // each sync pass and action in its own table.
            string tempCTTableName = string.Format(
                CultureInfo.InvariantCulture,
                "tempdb..[CT_{0}_{1}_{2}]",
                syncConcept,
                syncAction,
                tempId);
            return tempCTTableName;
        }

        /// <summary>
        /// Récupère le patterne du nom de la table temporaire contenant les CT. Utilisé notamment pour supprimer les tables.
        /// </summary>
        /// <param name="syncConcept">syncConcept</param>
        /// <param name="tempId">Id de la requête</param>
        /// <returns>pattern du nom de la table temporaire</returns>
        public static string GetTempCTTablePattern(SyncConcept syncConcept, Guid tempId)
        {
            // The % wildcard covers any action in a LIKE match, so every change table of one
            // concept and request can be found together for cleanup.
            string tempCTTableNamePattern = string.Format(
                CultureInfo.InvariantCulture,
                "CT_{0}_%_{1}",
                syncConcept,
                tempId);
            return tempCTTableNamePattern;
        }

        /// <summary>
        /// Recupère le nom de la table temporaire contenant les CT
        /// </summary>
        /// <param name="syncContext">context de synchro</param>
        /// <returns>nom de la table temporaire</returns>
        public static string GetTempCTTable(SyncContext syncContext)
        {
            // Uses the action stored in the context, even when GetSyncAction would return None.
            return GetTempCTTable(syncContext, syncContext.SyncAction);
        }

        /// <summary>
        /// Ajoute le commentaire de la table temp dans la requête du chargement de la CT
        /// </summary>
        /// <param name="query">Requête initiale</param>
        /// <returns>Requête avec le commentaire</returns>
        public static string CommentQuery(string query)
        {
            // Puts a comment in front naming the concept and temporary table, so the query can be
            // recognized on the server side.
            return string.Format(CultureInfo.InvariantCulture, @"/* CHARGEMENT_[{0}]_SYNCHRO 
 TABLE [{1}] 
 {2} */ 
",
                CurrentSyncContext.SyncConcept,
                GetTempCTTable(CurrentSyncContext),
                SqlQueryService.AddContextInfo()) + query;
        }

        #endregion

        #region Connect local (pour classe non héritée de DalServiceBase)

        /// <summary>
        /// Ajuste l'enregistrement pour prendre en charge le context de synchro,
        /// pour dissocier les modifications des applications et celles provenant des postes.
        /// </summary>
        /// <param name="querySyncConcept">Concept utilisé pour la requête</param>
        /// <param name="tableName">table concernée</param>
        /// <param name="keyColumns">clefs sur la table</param>
        /// <param name="connect">Objet connexion pour executer les requetes</param>
        /// <param name="businessResult">Résultat en cours</param>
        /// <returns></returns>
        public static int LockRecordWithSyncContext(
            SyncConcept querySyncConcept,
            string tableName,
            List<TableKeyColumn> keyColumns,
            Connect connect,
            BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(tableName, "tableName");
            ParameterHelper.CheckNullParameter(keyColumns, "keyColumns");
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // Trimmed because the name is put into generated SQL text.
            tableName = tableName.Trim();

            Connect localConnect = null;
            var result = new BusinessResult();
            int cptUpd = 0;
            if (keyColumns.Count >= 1)
            {
                SqlCommand cmd = null;
                // A transaction scope wraps the local connection so the update is either kept or
                // discarded as a whole.
                using (var ts = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
                {
                    localConnect = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        cmd = new CommonDalService().GetLockRecordCommand(tableName, keyColumns, localConnect, result);

                        if (!result.HasViolations() && cmd != null)
                        {
                            UseContextInQuery(querySyncConcept, cmd);
                            cptUpd = cmd.ExecuteNonQuery();
                        }
                    }
                    // Si la transaction est abandonnée, la commande est annulée
                    // Pas besoin de RollBack
                    catch (SqlException ex)
                    {
                        // SQL errors become violations in the local result instead of propagating.
                        new SqlDataExceptionHandler<object>().Analyze(ex, result);
                    }
                    finally
                    {
                        // Fermeture de la connexion locale
                        DalHelper.DisposeConnectLocal(localConnect, connect);
                    }

                    // The scope is completed only on success; otherwise the violations are copied
                    // into the caller's result and the work is discarded.
                    if (!result.HasViolations())
                    {
                        ts.Complete();
                    }
                    else
                    {
                        businessResult.Merge(result);
                    }
                }
            }

            // The number of rows updated, or 0 when there were no keys, no command, or an error.
            return cptUpd;
        }

        #endregion


        #region CommandSql sur Data Layer

        /// <summary>
        /// Ajoute les contraintes de récupération des enregistrements modifiés sur une query.
        /// </summary>
        /// <param name="command">la commande Sql</param>
        /// <param name="tableName">Table SQL de l'entité à récupérer</param>
        /// <param name="tableAliasName">Alias sur la table SQL de l'entité à récupérer</param>
        /// <param name="tableIdName">Nom de la colonne id de la table SQL de l'entité à récupérer</param>
        /// <param name="threshold">Le nombre d'élement rendu par requête</param>
        public static void AddSyncQueryParts(SqlCommand command, string tableName, string tableAliasName, string tableIdName, int? threshold)
        {
            // Ajout des informations du context de synchro
            command.CommandText = AddSyncQueryParts(command.CommandText, tableName, tableAliasName, tableIdName, threshold);

            // Same 1200-second timeout rule as the DataAccessCommand overload.
            if (CurrentSyncContext.OptimizeThreshold)
                command.CommandTimeout = 1200;
            
            AddSyncParameters(command);
        }

        /// <summary>
        /// Selectionne les champs pour la synchro
        /// </summary>
        /// <param name="command">L'objet requete</param>
        /// <param name="tableName">Table sur laquelle faire le jointure de synchro</param>
        /// <param name="tableIdName">Clefs primaire</param>
        public static void SelectSyncFields(DbCommand command, string tableName, string tableIdName)
        {
            command.CommandText = SelectSyncFields(command.CommandText, tableName, tableIdName);
        }

        /// <summary>
        /// Ajoute les paramètres relatives à la synchro dans une requête SQL
        /// </summary>
        /// <param name="command">Commande à formater</param>
        public static void AddSyncParameters(SqlCommand command)
        {
            SqlParameter keyParameter = null;
            // Same rule as the other overload: composite keys always page by the numeric order
            // field.
            var splittingKeyType = HasMultiPrimaryKeys ? SplittingKeyType.ByDateStamp : CurrentSyncContext.SyncConcept.GetSplittingKeyTypeValue(CurrentSyncContext.SyncAction);

            // Parametre DomainId
            if (command.Parameters.Contains("@DomainId"))
            {
                // Removed so the domain parameter is not added twice.
                command.Parameters.Remove(command.Parameters["@DomainId"]);
            }
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@PackageId", CurrentSyncContext.PackageId));

            // Type de clef de découpe
            switch (splittingKeyType)
            {
                case SplittingKeyType.ByGuid:
                    keyParameter = SqlQueryService.CreateNullableGuidParameter("@LastId",
                        String.IsNullOrEmpty(CurrentLastEntityId) ? null : (Guid?)new Guid(CurrentLastEntityId));
                    break;
                case SplittingKeyType.ByDateStamp:
                    // The cursor is parsed with the invariant culture and bound as a nullable
                    // 64-bit value.
                    keyParameter = SqlQueryService.CreateNullableLongParameter("@LastId",
                        String.IsNullOrEmpty(CurrentLastEntityId) ? null : (long?)Convert.ToInt64(CurrentLastEntityId, CultureInfo.InvariantCulture));
                    break;
                case SplittingKeyType.ByGuidAndDateStamp:
                    keyParameter = SqlQueryService.CreateStringParameter("@LastId", CurrentLastEntityId);
                    break;
            }
            // Added after the switch, so this relies on the splitting key type being one of the
            // three handled cases.
            command.Parameters.Add(keyParameter);
            //consomation du LastId 
            CurrentLastEntityId = null;
        }

        /// <summary>
        /// Utilise le context de connexion dans la requête
        /// </summary>
        /// <param name="querySyncConcept">Concept utilisé pour la requête</param>
        /// <param name="command">L'objet requete</param>
        public static void UseContextInQuery(SyncConcept querySyncConcept, SqlCommand command)
        {
            ParameterHelper.CheckNullParameter(command, "command");

            if (CurrentSyncContext != null && CurrentSyncContext.OptimizeThreshold)
                command.CommandTimeout = 1200;

            // Déclaration du Context
            command.CommandText = ContextDeclare + GetContextSetAndWith(string.Empty) + command.CommandText;

            // Paramètre ContextId
            AddContextParameter(querySyncConcept, command);
        }
        #endregion

        /// <summary>The level of information of a synchronisation's loads (the synchronisation block); a DAL tests it to know it
        /// loads for a synchronisation.</summary>
        public static Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels SyncInfoLevel => Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Synchronization;
    }
}
