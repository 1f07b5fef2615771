/*
 * Reads the .jdz-format XML of a device sync history from the database, sorts its nodes by sync
 * status and turns them into entities or map objects, along with helpers that complete plots and
 * harvest supports and reproject base64 WKB geometries. The usual path is GetEntitiesFromPCFormat,
 * then GetPCFormatNodes, then GetEntitiesFromNodes, which converts each node string through
 * GetEntityFromPCFormat. GetPCFormatNodes reads the stream through GetNodes when none is passed
 * in. It resumes after the last processed entity id held in SyncSqlQueryService.CurrentSyncContext
 * and writes the new last id back to SyncSqlQueryService.CurrentLastEntityId. Instance state
 * shared across calls includes the _pcFormatFields cache, _usersById, _folderProperties and
 * _pcFormatNode. ConvertWkbToWgs84Deg therefore relies on _folderProperties already holding the
 * current SRS id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Xml.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Mobility
{
    public partial class SyncPCFormatService : ISyncPCFormatService
    {
        /// <summary>
        /// Completes a plot read from the .jdz: it reprojects the geometry to WGS84, resolves the
        /// login of the last user from the document root, and derives the sowing week from the
        /// sowing date.
        /// </summary>
        private void CompleteJsonPlotFromPCFormat(Lanlavik.PV.Common.Mobility.Json.JsonPlot jsonPlot, XDocument doc, BusinessResult br)
        {
            if (jsonPlot.Wkb != null)
            {
                jsonPlot.Wkb = ConvertWkbToWgs84Deg(jsonPlot.Wkb);
            }

            // If the LastUserId attribute is missing or cannot be parsed, lastUserId stays
            // Guid.Empty, and the lookup below then normally finds no user.
            Guid.TryParse(doc.Root.Attribute(PCFormatPlotProperty.LastUserId.ToString())?.Value, out Guid lastUserId);
            LoadUsers(br);
            // An unknown user leaves the login null instead of failing the completion.
            _usersById.TryGetValue(lastUserId, out PVUser user);
            jsonPlot.LastTracabilityClosingUserLogin = user?.Login;
            if (jsonPlot.SowingDate != null)
            {
                // If the date cannot be parsed, sowingDate is DateTime.MinValue, and the week is
                // then computed from that value.
                DateTime.TryParse(jsonPlot.SowingDate, out DateTime sowingDate);
                jsonPlot.SowingWeek = DateHelper.GetWeekOfYear(sowingDate, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Sort key for SPE surface kinds: soil gives 0, area gives 1, walking generator gives 2,
        /// and every other code gives 99, so unknown kinds sort last.
        /// </summary>
        private static int GetSpeSurfaceOrder(SurfaceKind sk)
        {
            return sk.Code == SPEKinds.SPE_kind_soil.GetDataValue() ? 0
                : sk.Code == SPEKinds.SPE_kind_area.GetDataValue() ? 1
                : sk.Code == SPEKinds.SPE_kind_walking_generator.GetDataValue() ? 2
                : 99;
        }

        /// <summary>
        /// Matches a Guid against a string taken from the .jdz, which may be written with or
        /// without braces.
        /// </summary>
        private bool CompareGuidAndString(Guid g, string s)
        {
            var gFormated = SyncPCFormatRule.GetFormatedGuid(g);
            // This is true when s equals the catalogue-formatted Guid, or when the formatted value
            // is s wrapped in braces.
            return gFormated == s || gFormated == "{" + s + "}";
        }

        /// <summary>
        /// Aligns the harvest's per-support production facts with the action's plots: facts for
        /// supports the action no longer has are removed, and each missing support is added with
        /// the same unit.
        /// </summary>
        private static void CompleteActionSupportHarvests(Lanlavik.PV.Common.Action.Action action, ActionHarvest actionHarvest)
        {
            // A null or empty fact list is left as it is, because there is no unit to copy onto
            // new entries.
            if (actionHarvest.ActionSupportProdFacts == null || !actionHarvest.ActionSupportProdFacts.Any())
            {
                return;
            }

            // The unit is read before the removal below, because that removal may empty the list.
            // Example: plots {A,B} and facts {B,C} give C removed and A added with B's unit.
            var unitId = actionHarvest.ActionSupportProdFacts[0].UnitId;
            // The action's support ids are rebuilt for every fact tested; this is a linear scan
            // per fact.
            actionHarvest.ActionSupportProdFacts.RemoveAll(ash => !action.ActionPlots.Select(sup => sup.SupportId).Contains(ash.SupportId));

            // On ajoute ensuite les ids des zones de l'action non prédéfinies dans le .jdz
            foreach (var supportId in action.ActionPlots.Select(plot => plot.SupportId).Except(actionHarvest.ActionSupportProdFacts.Select(sup => sup.SupportId)).ToHashSet())
            {
                // The set built above removes duplicate support ids, so each missing support gets
                // exactly one entry.
                actionHarvest.ActionSupportProdFacts.Add(new ActionSupportHarvest { SupportId = supportId, UnitId = unitId });
            }
        }

        /// <summary>
        /// Decodes the base64 WKB, interprets it in the folder's current SRS taken from
        /// _folderProperties, transforms it to EPSG:4326 and encodes it back to base64.
        /// </summary>
        private string ConvertWkbToWgs84Deg(string wkb)
        {
            // The cast assumes the folder property holds a string; a missing key in
            // _folderProperties fails here.
            string currentSrsId = (string)(_folderProperties[PCFormatFolderProperty.CurrentSrsId]);
            var geo = GeometryBase.FromWKB(Convert.FromBase64String(wkb), currentSrsId);
            geo.Transform("EPSG:4326");
            return Convert.ToBase64String(geo.ToWKB());
        }

        /// <summary>
        /// The inverse of ConvertWkbToWgs84Deg: the input is read as EPSG:4326 and transformed to
        /// srsId. The parameter holds WGS84 WKB in base64.
        /// </summary>
        public static string ConvertWgs84DegToWkb(string wkb, string srsId)
        {
            GeometryBase geo = GeometryBase.FromWKB(Convert.FromBase64String(wkb), "EPSG:4326");
            geo.Transform(srsId);
            return Convert.ToBase64String(geo.ToWKB());
        }

        /// <summary>
        /// Copies the crop type and the main field id from the .jdz field node whose PlotId matches
        /// the plot's id, and returns any read errors.
        /// </summary>
        private BusinessResult GetFieldProperties(DeviceSyncFilter deviceSyncFilter, SyncMobilityDirection syncDirection, Connect connect, Lanlavik.PV.Common.Mobility.Json.JsonPlot jsonPlot)
        {
            BusinessResult br = new BusinessResult();

            // The field nodes are read once per service instance and cached. A failed read leaves
            // the cache null, so the next call tries again.
            if (_pcFormatFields == null)
            {
                // on récupère l'ensemble des champs à chaque 1er appel de la méthode GetPCFormatNodes(), à ce moment là, la valeur ne doit pas être initialisée
                BusinessResult<List<Dictionary<string, string>>> brNodes = ReadNodes(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, PCFormatNode.PCFormatNodeField, connect);
                br.Merge(brNodes);

                if (brNodes.IsSuccess)
                {
                    _pcFormatFields = brNodes.Value;
                }
            }

            if (_pcFormatFields != null)
            {
                // The first field whose PlotId equals the plot id wins. When none matches, the
                // plot is left unchanged.
                Dictionary<string, string> pcFormatField = _pcFormatFields.FirstOrDefault(item => item[PCFormatPlotProperty.PlotId.ToString()] == jsonPlot.Id);
                if (pcFormatField != null)
                {
                    // The dictionary indexer is used, so a field node without CropType or
                    // DefaultPlotId throws KeyNotFoundException.
                    jsonPlot.CropType = pcFormatField[PCFormatFieldProperty.CropType.ToString()];
                    jsonPlot.MainFieldId = pcFormatField[PCFormatFieldProperty.DefaultPlotId.ToString()];
                }
            }

            return br;
        }

        /// <summary>
        /// Runs a SELECT that returns the .jdz XML in a "Data" column and returns the first row's
        /// value, or a null Value when no row comes back.
        /// </summary>
        public BusinessResult<string> GetNodes(Connect connect, string query)
        {
            BusinessResult<string> result = new BusinessResult<string>();
            // The transaction scope follows the caller's connection options. An exception leaves
            // the scope uncompleted, so it is disposed without committing.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = connect.GetConnectLocal();
                BusinessResult br = new BusinessResult();
                try
                {
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        // The query is always given the domain id parameter.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter(false));
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result.Value = SqlQueryService.GetStringFromDataReader(reader, "Data");
                            }
                        }
                    }
                }
                finally
                {
                    // The local connection is released even when the command throws.
                    connectLocal.DisposeConnectLocal(connect);
                }

                // Nothing is merged into br, so the scope completes whenever no exception was
                // raised.
                if (!br.HasViolations())
                {
                    scope.Complete();
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the serialized XML nodes of one .jdz node kind, grouped by sync status. Only
        /// nodes whose id attribute sorts after the last processed id of the current sync context
        /// are kept, and criterias can filter them further.
        /// </summary>
        public BusinessResult<Dictionary<SyncStatus, List<string>>> GetPCFormatNodes<TKey>(
            DeviceSyncFilter deviceSyncFilter, string pcFormatStream, PCFormatNode pcFormatNode, string idAttributeName,
            ThresholdConcept thresholdConcept, SyncMobilityDirection syncDirection,
            Dictionary<System.Enum, List<string>> criterias, Connect connect
        )
            where TKey : struct
        {
            ParameterHelper.CheckNullParameter(deviceSyncFilter, nameof(deviceSyncFilter));
            // When there is no sync context, this stays empty, so every node with a non-empty id
            // passes the "greater than" test.
            string lastEntityId = string.Empty;

            BusinessResult<Dictionary<SyncStatus, List<string>>> result = new BusinessResult<Dictionary<SyncStatus, List<string>>>() { Value = new Dictionary<SyncStatus, List<string>>() };

            BusinessResult<string> br = null;
            List<string> pcFormatNodeLst = new List<string>();
            XDocument xDocPCFormat = null;

            // si le flux .jdz n'est pas en paramètre (utile en cas de besoin de la part des DMO Xamarin), on récupère le flux .jdz avant d'effectuer les traitements
            if (string.IsNullOrEmpty(pcFormatStream))
            {
                // The stream is read from the database only when the caller did not supply it.
                string pcFormatNodePath = SyncPCFormatRule.GetNodePath(pcFormatNode, false);
                BusinessResult<string> brGetQuery = XmlDalService.GetSelectQuery(PrepareQueryParameters(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, pcFormatNode, pcFormatNodePath));

                if (brGetQuery != null && brGetQuery.IsSuccess)
                {
                    BusinessResult brGetSelectQuery = new BusinessResult();
                    // This BusinessResult is new and empty, so merging it adds nothing; only br
                    // carries the read's messages.
                    result.Merge(brGetSelectQuery);

                    br = GetNodes(connect, brGetQuery.Value);
                    result.Merge(br);

                    pcFormatStream = br.Value;
                }
            }

            if (!string.IsNullOrEmpty(pcFormatStream))
            {
                // Without a stream, xDocPCFormat stays null and every status receives the same
                // initial empty list.
                xDocPCFormat = XDocument.Parse(pcFormatStream);
            }

            // On recherche les entités par état. Les entités n'ayant pas d'état sont ajoutés
            foreach (SyncStatus status in Enum.GetValues(typeof(SyncStatus)))
            {
                #region Gestion des contextes

                // Added, Updated and Deleted each take their own resume id from the context. Other
                // statuses, such as NoChange, keep the value left by the previous loop pass.
                if (SyncSqlQueryService.CurrentSyncContext != null)
                {
                    switch (status)
                    {
                        case SyncStatus.Added:
                        {
                            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Added;
                            lastEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;
                            break;
                        }

                        case SyncStatus.Updated:
                        {
                            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Updated;
                            lastEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
                            break;
                        }

                        case SyncStatus.Deleted:
                        {
                            SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Deleted;
                            lastEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
                            break;
                        }
                    }
                }

                #endregion Gestion des contextes

                if (xDocPCFormat != null)
                {
                    // A null resume id skips the status completely, so the returned dictionary has
                    // no key for it.
                    if (lastEntityId == null)
                    {
                        continue;
                    }

                    CommonRule comRule = new CommonRule();
                    // A Guid resume id is rewritten in the catalogue format so that the string
                    // comparison below lines up with the ids stored in the XML.
                    if (comRule.TryParseStringTo<Guid>(lastEntityId, out Guid refId))
                    {
                        // on récupère la valeur GUID formaté correspondant au paramètre de catalogue
                        lastEntityId = SyncPCFormatRule.GetFormatedGuid(refId);
                    }

                    // NoChange selects nodes without a Status attribute; the other statuses select
                    // nodes whose Status equals the status's string value. Nodes are sorted by id
                    // and kept only if their id compares greater than lastEntityId, ignoring case.
                    pcFormatNodeLst = xDocPCFormat.Elements(SyncPCFormatRule.GetPCFormatNodeMaster(pcFormatNode).ToString())
                        .Elements(pcFormatNode.StringValueOf()).OrderBy(elem => elem.Attribute(idAttributeName).Value)
                        .Where(elem => ((elem.Attribute(PCFormatFolderProperty.Status.ToString()) == null && status == SyncStatus.NoChange)
                                        || (status != SyncStatus.NoChange && elem.Attribute(PCFormatFolderProperty.Status.ToString()) != null
                                                                          && (elem.Attribute(PCFormatFolderProperty.Status.ToString()).Value == status.StringValueOf())))
                                       && string.Compare(elem.Attribute(idAttributeName).Value, lastEntityId, StringComparison.OrdinalIgnoreCase) > 0)
                        .Select(elem => elem.ToString())
                        .ToList();

                    // Each criterion names an attribute through its enum key and keeps only nodes
                    // whose value is in its list. Several criteria must all match, and each node
                    // string is parsed again for every criterion.
                    if (criterias != null && pcFormatNodeLst.Any())
                    {
                        foreach (var criteria in criterias)
                        {
                            pcFormatNodeLst = pcFormatNodeLst.Where(item => criteria.Value.Contains(XDocument.Parse(item).Element(pcFormatNode.StringValueOf()).Attribute(criteria.Key.ToString()).Value)).ToList();
                        }
                    }
                }

                // On calcule l'ID de la dernière entité de la requête pour le contexte attendu et on le transmet à la requête au tour de boucle suivant
                if (status != SyncStatus.NoChange)
                {
                    // The id of the last node in the sorted, filtered list becomes the resume
                    // point passed on to the query of the next pass.
                    if (pcFormatNodeLst.Any())
                    {
                        string value = XDocument.Parse(pcFormatNodeLst.Last()).Element(pcFormatNode.StringValueOf()).Attribute(idAttributeName).Value;

                        CommonRule comRule = new CommonRule();
                        // The value is stored only if it parses as TKey; otherwise
                        // CurrentLastEntityId keeps its earlier value.
                        if (comRule.TryParseStringTo<TKey>(value, out TKey tValue))
                        {
                            SyncSqlQueryService.CurrentLastEntityId = tValue.ToString();
                        }
                    }
                    else
                    {
                        // On supprimer la valeur du contexte pour qu'au éventuel prochain appel, on repasse sur la valeur stockée en BDD
                        SyncSqlQueryService.CurrentLastEntityId = null;
                    }
                }

                // Enum.GetValues yields each status once, so Add never meets a duplicate key.
                result.Value.Add(status, pcFormatNodeLst);
            }

            return result;
        }

        #region GetPVMapObjectsFromNodes

        /// <summary>
        /// Shortcut that always reads the stream from the database and applies no criteria.
        /// </summary>
        public BusinessResult<Dictionary<SyncStatus, List<string>>> GetPCFormatNodes<TKey>(DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode, string idAttributeName,
            ThresholdConcept thresholdConcept, SyncMobilityDirection syncDirection, Connect connect)
            where TKey : struct
        {
            return GetPCFormatNodes<TKey>(deviceSyncFilter, null, pcFormatNode, idAttributeName, thresholdConcept, syncDirection, null, connect);
        }

        /// <summary>
        /// Builds map objects from the .jdz nodes that carry exactly the given status, together
        /// with guidance and reference line descriptions.
        /// </summary>
        public BusinessResult<List<PVMapObject>> GetPVMapObjectsFromNodes(DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode, string srsId,
            out List<GuidanceDescription> guidanceDescriptions, out List<ReferenceLineDescription> referenceLineDescriptions, SyncStatus syncStatus,
            SyncMobilityDirection syncDirection, Connect connect)
        {
            ParameterHelper.CheckNullParameter(deviceSyncFilter, nameof(deviceSyncFilter));

            BusinessResult<List<PVMapObject>> result = new BusinessResult<List<PVMapObject>>
            {
                Value = new List<PVMapObject>()
            };

            BusinessResult<string> br = null;

            // Préparation des paramètres de la requête
            guidanceDescriptions = new List<GuidanceDescription>();
            referenceLineDescriptions = new List<ReferenceLineDescription>();
            string pcFormatNodePath = SyncPCFormatRule.GetNodePath(pcFormatNode, false);
            // Unlike GetPCFormatNodes, this always queries the database and applies no resume id
            // and no ordering.
            BusinessResult<string> brGetQuery = XmlDalService.GetSelectQuery(PrepareQueryParameters(deviceSyncFilter.SyncDeviceHistoryId, syncDirection, pcFormatNode, pcFormatNodePath));

            if (brGetQuery != null && brGetQuery.IsSuccess)
            {
                br = GetNodes(connect, brGetQuery.Value);
            }

            // When the query cannot be built or returns no data, the result is an empty list and
            // the out lists are empty.
            if (br != null && !string.IsNullOrEmpty(br.Value))
            {
                List<string> pcFormatNodeLst = XDocument.Parse(br.Value)
                    .Elements(SyncPCFormatRule.GetPCFormatNodeMaster(pcFormatNode).ToString())
                    .Elements(pcFormatNode.StringValueOf()).Where(elem => elem.Attribute(PCFormatFolderProperty.Status.ToString())?.Value == syncStatus.StringValueOf())
                    .Select(elem => elem.ToString()).ToList();

                // The out lists created above are replaced by the ones produced from the nodes.
                result = GetMapObjectsFromNodes(deviceSyncFilter, syncDirection, srsId, pcFormatNode, pcFormatNodeLst, out guidanceDescriptions, out referenceLineDescriptions, connect);
            }

            return result;
        }

        #endregion GetPVMapObjectsFromNodes

        #region GetEntitiesFromNodes

        /// <summary>
        /// Retourne les entités associées aux états de synchronisation dictionnaire nodes
        /// </summary>
        /// <typeparam name="TEntity">Type d'entité en retour</typeparam>
        /// <typeparam name="TKey">Type de valeur de l'ID de l'entité en retour</typeparam>
        /// <param name="entityKind">Type de l'entité selon EntityKind (optionel). Utilisé s'il y a des règles de synchronisation à appliquer selon le type d'entité en retour.</param>
        /// <param name="nodes">Dictionnaire contenant les informations de synchronisation</param>
        /// <param name="pcFormatNode">Type de noeud .jdz (<see cref="PCFormatNode"/>) utilisé pour renvoyé les entités générées (ce paramètre ne devrait pas exister)</param>
        /// <param name="idSelector">Fonction renvoyant la valeur de l'ID de l'entité (paramètre servant à alimenter la liste des entités supprimées)</param>
        /// <param name="deviceSyncFilter">Contient l'historique de synchronisation du périphérique mobile (souvent la 2eme requête) et son unique identifiant (GUID)</param>
        /// <param name="syncDirection">La direction de synchronisation de l'application ciblée par la requête</param>
        /// <param name="connect">Connecteur</param>
        /// <param name="withoutStatusEntities">Liste d'entités sans état dans le .jdz</param>
        /// <param name="addedEntities">Liste de nouvelles entités à ajouter dans PocketVision</param>
        /// <param name="updatedEntities">Liste d'entités à mettre à jour dans PocketVision</param>
        /// <param name="deletedEntityIds">Liste de l'ID des entités à supprimer dans PocketVision</param>
        /// <returns>Toujours vide.
        /// Ce BusinessResult est soit Succeed, soit Failed (le renvoi de messages d'erreur/d'information n'est pas prise en compte) </returns>
        public BusinessResult GetEntitiesFromNodes<TEntity, TKey>(EntityKind entityKind, Dictionary<SyncStatus, List<string>> nodes, PCFormatNode pcFormatNode, Func<TEntity, TKey> idSelector, DeviceSyncFilter deviceSyncFilter,
            out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, SyncMobilityDirection syncDirection, Connect connect)
            where TEntity : class, new()
            where TKey : struct
        {
            BusinessResult result = new BusinessResult();

            withoutStatusEntities = new List<TEntity>();
            addedEntities = new List<TEntity>();
            updatedEntities = new List<TEntity>();
            deletedEntityIds = new List<Guid>();

            // A status missing from nodes leaves its output as the empty list created above.
            foreach (KeyValuePair<SyncStatus, List<string>> node in nodes)
            {
                List<TEntity> entities = new List<TEntity>();

                foreach (string pcFormatNode2 in node.Value)
                {
                    BusinessResult<TEntity> brEntity = GetEntityFromPCFormat<TEntity>(entityKind, pcFormatNode2, pcFormatNode, deviceSyncFilter, syncDirection, connect);

                    // Nodes that fail conversion are dropped without their messages reaching
                    // result.
                    if (brEntity.IsSuccess)
                    {
                        entities.Add(brEntity.Value);
                    }
                }

                // Determinations des parametres de sync d'entite, phase 31
                if (entityKind == EntityKind.Cadastre)
                {
                    // Only cadastre entities have their sync status set from the node's status
                    // before being sorted into the outputs.
                    SyncPCFormatRule.SetSyncStatus(entities, node.Key);
                }

                switch (node.Key)
                {
                    case SyncStatus.NoChange:
                        withoutStatusEntities = new List<TEntity>(entities);
                        break;

                    case SyncStatus.Added:
                        addedEntities = new List<TEntity>(entities);
                        break;

                    case SyncStatus.Updated:
                        updatedEntities = new List<TEntity>(entities);
                        break;

                    case SyncStatus.Deleted:
                        // The deleted ids are a deferred Select over the converted entities, so
                        // idSelector runs only when the caller enumerates them.
                        deletedEntityIds = entities.Select(idSelector);
                        break;
                }
            }

            return result;
        }

        #endregion GetEntitiesFromNodes

        /// <summary>
        /// Entry point that reads and filters the nodes of one .jdz node kind, then converts them
        /// into entity lists by status. The out values stay null when reading the nodes fails.
        /// </summary>
        public BusinessResult GetEntitiesFromPCFormat<TEntity, TKey>(EntityKind entityKind, DeviceSyncFilter deviceSyncFilter, string pcFormatStream,
            PCFormatNode pcFormatNode, ThresholdConcept thresholdConcept, Func<TEntity, TKey> idSelector, SyncMobilityDirection syncDirection, object idAttributeName,
            Dictionary<System.Enum, List<string>> criterias,
            out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities,
            out IEnumerable deletedEntityIds, Connect connect = null)
            where TEntity : class, new()
            where TKey : struct
        {
            BusinessResult result = new BusinessResult();

            withoutStatusEntities = null;
            addedEntities = null;
            updatedEntities = null;
            deletedEntityIds = null;

            // The node kind is stored in instance state before the nodes are read and converted.
            _pcFormatNode = pcFormatNode;
            // idAttributeName is passed as its ToString() value, so an enum value gives its member
            // name.
            BusinessResult<Dictionary<SyncStatus, List<string>>> brNodes = GetPCFormatNodes<TKey>(deviceSyncFilter, pcFormatStream, pcFormatNode, idAttributeName.ToString(), thresholdConcept, syncDirection, criterias, connect);
            result.Merge(brNodes);

            // Conversion runs only when reading the nodes succeeded.
            if (result.IsSuccess)
            {
                result.Merge(GetEntitiesFromNodes(entityKind, brNodes.Value, pcFormatNode, idSelector, deviceSyncFilter, out withoutStatusEntities, out addedEntities, out updatedEntities, out deletedEntityIds, syncDirection, connect));
            }

            return result;
        }

        public BusinessResult GetEntitiesFromPCFormat<TEntity, TKey>(EntityKind entityKind, DeviceSyncFilter deviceSyncFilter, PCFormatNode pcFormatNode,
            ThresholdConcept thresholdConcept, Func<TEntity, TKey> idSelector, SyncMobilityDirection syncDirection, object idAttributeName,
            out IEnumerable withoutStatusEntities, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds,
            Connect connect = null)
            where TEntity : class, new()
            where TKey : struct
        {
            // Shortcut that reads the stream from the database and applies no criteria.
            return GetEntitiesFromPCFormat(entityKind, deviceSyncFilter, null, pcFormatNode, thresholdConcept, idSelector, syncDirection, idAttributeName, null,
                out withoutStatusEntities, out addedEntities, out updatedEntities, out deletedEntityIds, connect);
        }
    }
}
