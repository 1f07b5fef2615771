using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
/// Service de synchronisation des éléments de paramétrage
/// </summary>
public partial class SyncPCFormatService : ISyncPCFormatService
{
    /// <summary>
    /// Récupérer tous les JsonCompleteSupplyInvoice à partir des JsonSupplyInvoice
    /// </summary>
    /// <param name="json">JSON du smartphone</param>
    internal static List<JsonCompleteSupplyInvoice> GetCompleteJsonSupplyInvoices(JsonFolderDataExchange json)
    {
        List<JsonCompleteSupplyInvoice> completeJsonSupplyInvoices;
        JsonCompleteSupplyInvoice jsonCompleteSupplyInvoice;
        List<JsonItemSupplyInvoice> jsonItemSupplyInvoices;

        // Listes du retour
        completeJsonSupplyInvoices = new List<JsonCompleteSupplyInvoice>();
        // Both SupplyInvoices and ItemSupplyInvoices are read without a null check, so the export
        // must provide them, possibly empty.
        foreach (JsonSupplyInvoice jsonSupplyInvoice in json.SupplyInvoices)
        {
            // Recopier les attributs dans JsonCompleteSupplyInvoice
            jsonCompleteSupplyInvoice = ReflectionHelper.GetEntity<JsonSupplyInvoice, JsonCompleteSupplyInvoice>(jsonSupplyInvoice);

            // Récupérer les articles relatifs à ce bon d'approvisionnement
            jsonItemSupplyInvoices = json.ItemSupplyInvoices.Where(item => item.SupplyInvoiceId == jsonCompleteSupplyInvoice.Id).ToList();
            if (jsonItemSupplyInvoices.Any())
            {
                // Ajouter JsonItemSupplyInvoices
                jsonCompleteSupplyInvoice.JsonItemSupplyInvoices.AddRange(jsonItemSupplyInvoices);
            }
            completeJsonSupplyInvoices.Add(jsonCompleteSupplyInvoice);
        }
        return completeJsonSupplyInvoices;
    }


    #region Méthodes internes publiques

    /// <summary>
    /// Récupérer tous les JsonCompleteIntervention à partir des JsonIntervention
    /// </summary>
    /// <param name="smartphoneFolderDataExchange">Données récupérées à partir de la tablette</param>
    internal List<JsonCompleteIntervention> GetCompleteJsonInterventions(JsonFolderDataExchange smartphoneFolderDataExchange)
    {
        JsonCompleteIntervention jsonCompleteIntervention;
        List<JsonCompleteIntervention> completeJsonInterventions;

        // Listes du retour
        completeJsonInterventions = new List<JsonCompleteIntervention>();
        foreach (JsonIntervention jsonIntervention in smartphoneFolderDataExchange.Interventions)
        {
            // Recopier les attributs dans JsonCompleteIntervention
            jsonCompleteIntervention = ReflectionHelper.GetEntity<JsonIntervention, JsonCompleteIntervention>(jsonIntervention);

            // Récupérer les parcelles relatives à cette intervention            
            jsonCompleteIntervention.JsonInterventionPlots = smartphoneFolderDataExchange.InterventionPlots.Where(item => item.InterventionId == jsonIntervention.Id).ToList();
            // Exports without an InterventionDocuments list leave JsonInterventionDocuments as the
            // copy from GetEntity left it instead of failing.
            if (smartphoneFolderDataExchange.InterventionDocuments != null) // Champ ajouté le 21/08/2023 => Environnements majeur < 0 possible
            {
                jsonCompleteIntervention.JsonInterventionDocuments = smartphoneFolderDataExchange.InterventionDocuments.Where(item => item.InterventionId == jsonIntervention.Id).ToList();
            }

            // Each resource kind (supplies, labours, equipments) may come back null when the
            // intervention has none of it.
            jsonCompleteIntervention.JsonInterventionSupplies = GetCompleteJsonInterventionProdFacts<JsonInterventionSupply, JsonInterventionPlotSupply, JsonCompleteInterventionSupply>(jsonIntervention.Id, smartphoneFolderDataExchange.InterventionSupplies, smartphoneFolderDataExchange.InterventionPlotSupplies,
                item => item.InterventionId,
                item => item.InterventionId,
                item => item.SupplyId,
                item => item.SupplyId,
                item => item.JsonInterventionSupportProdFacts);

            // Récupérer les Récoltes de l'intervention du smartphone
            List<JsonCompleteInterventionPlotHarvest> jsonCompleteInterventionPlotHarvests = GetCompleteJsonInterventionPlotHarvest<JsonInterventionPlotHarvest, JsonInterventionPlotHarvestMovement, JsonCompleteInterventionPlotHarvest>(jsonIntervention.Id, smartphoneFolderDataExchange.InterventionPlotHarvests, smartphoneFolderDataExchange.InterventionPlotHarvestMovements,
                 item => item.InterventionId,
                 item => item.InterventionId,
                 item => item.HarvestId,
                 item => item.HarvestId,
                 item => item.SupportId,
                 item => item.SupportId,
                 item => item.JsonInterventionPlotHarvestMovements);

            // Harvests are built in two steps: plot harvests first get their movements, then those
            // complete plot harvests are attached to each harvest by intervention and harvest id.
            jsonCompleteIntervention.JsonInterventionHarvests = GetCompleteJsonInterventionProdFacts<JsonInterventionHarvest, JsonCompleteInterventionPlotHarvest, JsonCompleteInterventionHarvest>(jsonIntervention.Id, smartphoneFolderDataExchange.InterventionHarvests, jsonCompleteInterventionPlotHarvests,
                item => item.InterventionId,
                item => item.InterventionId,
                item => item.HarvestId,
                item => item.HarvestId,
                item => item.JsonCompleteInterventionPlotHarvests);

            jsonCompleteIntervention.JsonInterventionLabours = GetCompleteJsonInterventionProdFacts<JsonInterventionLabour, JsonInterventionPlotLabour, JsonCompleteInterventionLabour>(jsonIntervention.Id, smartphoneFolderDataExchange.InterventionLabours, smartphoneFolderDataExchange.InterventionPlotLabours,
                item => item.InterventionId,
                item => item.InterventionId,
                item => item.LabourId,
                item => item.LabourId,
                item => item.JsonInterventionSupportProdFacts);

            // Recupérer les équipements relatifs à cette intervention            
            jsonCompleteIntervention.JsonInterventionEquipments = GetCompleteJsonInterventionProdFacts<JsonInterventionEquipment, JsonInterventionPlotEquipment, JsonCompleteInterventionEquipment>(jsonIntervention.Id, smartphoneFolderDataExchange.InterventionEquipments, smartphoneFolderDataExchange.InterventionPlotEquipments,
                item => item.InterventionId,
                item => item.InterventionId,
                item => item.EquipmentId,
                item => item.EquipmentId,
                item => item.JsonInterventionSupportProdFacts);

            // Ajouter l'intervention JsonCompleteIntervention à la liste des Intervention du retour
            completeJsonInterventions.Add(jsonCompleteIntervention);
        }

        return completeJsonInterventions;
    }

    /// <summary>
    /// Récupérer les elements du json sur le PC Correspondants aux elements du Json sur la tablette
    /// </summary>
    /// <param name="interventionId">Id de l'intervention</param>
    /// <param name="interventionPlotHarvests">Liste des actions de récolte</param>
    /// <param name="interventionPlotHarvestMovements">Liste des mouvements de récolte</param>
    /// <param name="actionIdInHarvestsSelector">Selecteur de l'ActionId de la récolte</param>
    /// <param name="actionIdInMovementsSelector">Selecteur de l'ActionId du mouvement de récolte</param>
    /// <param name="harvestIdInHarvestsSelector">Selecteur du HarvestId de la récolte</param>
    /// <param name="harvestIdInMovementsSelector">Selecteur du HarvestId du mouvement de récolte</param>
    /// <param name="supportIdInHarvestsSelector">Selecteur du SupportId de la récolte</param>
    /// <param name="supportIdInMovementsSelector">Selecteur du SupportId du mouvement de récolte</param>
    /// <param name="find">Récupère l'élément attendu</param>
    private static List<TJsonCompleteInterventionPlotHarvest> GetCompleteJsonInterventionPlotHarvest<TJsonInterventionPlotHarvest,TJsonInterventionPlotHarvestMovement,TJsonCompleteInterventionPlotHarvest>(string interventionId, List<TJsonInterventionPlotHarvest> interventionPlotHarvests, 
        List<TJsonInterventionPlotHarvestMovement> interventionPlotHarvestMovements,
        Func<TJsonInterventionPlotHarvest,string> actionIdInHarvestsSelector,
        Func<TJsonInterventionPlotHarvestMovement,string> actionIdInMovementsSelector,
        Func<TJsonInterventionPlotHarvest,string> harvestIdInHarvestsSelector,
        Func<TJsonInterventionPlotHarvestMovement,string> harvestIdInMovementsSelector,
        Func<TJsonInterventionPlotHarvest,string> supportIdInHarvestsSelector,
        Func<TJsonInterventionPlotHarvestMovement,string> supportIdInMovementsSelector,
        Func<TJsonCompleteInterventionPlotHarvest,List<TJsonInterventionPlotHarvestMovement>> find)
        where TJsonInterventionPlotHarvest: class, new()
        where TJsonInterventionPlotHarvestMovement: class, new()
        where TJsonCompleteInterventionPlotHarvest: class,TJsonInterventionPlotHarvest, new()
    {
        // Returns null when interventionPlotHarvests is null, and an empty list when the list
        // exists but holds no harvest for this intervention.
        TJsonCompleteInterventionPlotHarvest jsonCompleteInterventionPlotHarvest;
        List<TJsonCompleteInterventionPlotHarvest> completeJsonInterventionPlots;

        // Listes du retour
        jsonCompleteInterventionPlotHarvest = default;
        completeJsonInterventionPlots = null;

        if (interventionPlotHarvests != null)
        {
            // Liste des éléments JsonInterventionPlotHarvest avec le context de l'action
            completeJsonInterventionPlots = new List<TJsonCompleteInterventionPlotHarvest>();

            // Récupérer les recoltes
            // interventionPlotHarvests contient uniquement les Harvest des parcelles suivi
            foreach (var plotHarvest in interventionPlotHarvests.Where(item => actionIdInHarvestsSelector.Invoke(item) == interventionId).ToList())
            {
                jsonCompleteInterventionPlotHarvest = ReflectionHelper.GetEntity<TJsonInterventionPlotHarvest, TJsonCompleteInterventionPlotHarvest>(plotHarvest);

                // Récupérer les Mouvements associés à la récolte
                var interventionPlotHarvestsMovements = interventionPlotHarvestMovements.Where(item => actionIdInMovementsSelector.Invoke(item) == actionIdInHarvestsSelector.Invoke(plotHarvest)
                                                                                                && harvestIdInMovementsSelector.Invoke(item) == harvestIdInHarvestsSelector.Invoke(plotHarvest)
                                                                                                && supportIdInMovementsSelector.Invoke(item) == supportIdInHarvestsSelector.Invoke(plotHarvest)).ToList();

                // Ajouter les mouvements correspondants
                find.Invoke(jsonCompleteInterventionPlotHarvest).AddRange(interventionPlotHarvestsMovements);

                completeJsonInterventionPlots.Add(jsonCompleteInterventionPlotHarvest);
            }
        }

        return completeJsonInterventionPlots;
    }

    /// <summary>
    /// Récupérer les elements du json sur le PC Correspondants aux elements du Json sur la tablette
    /// </summary>
    /// <param name="interventionId">Id de l'intervention</param>
    /// <param name="jsonInterventionProdFacts">Liste des actions</param>
    /// <param name="jsonInterventionPlotProdFacts">Liste des ressources in situ</param>
    /// <param name="prodFactInterventionIdSelector">Lecteur du InterventionId de l'action</param>
    /// <param name="plotProdFactInterventionIdSelector2">Lecteur du InterventionId de la ressource</param>
    /// <param name="interventionProdFactIdSelector">Lecteur de l'ID de l'action</param>
    /// <param name="interventionPlotProdFactIdSelector">Lecteur de l'ID de la ressource</param>
    /// <param name="interventionPlotProdFactSelector">Lecteur de la propriété List des sous ressources</param>
    private List<TCompleteJsonInterventionProdFact> GetCompleteJsonInterventionProdFacts<TJsonInterventionProdFact, TJsonInterventionPlotProdFact, TCompleteJsonInterventionProdFact>(
                    string interventionId,
                    List<TJsonInterventionProdFact> jsonInterventionProdFacts,
                    List<TJsonInterventionPlotProdFact> jsonInterventionPlotProdFacts,
                    Func<TJsonInterventionProdFact, string> prodFactInterventionIdSelector,
                    Func<TJsonInterventionPlotProdFact, string> plotProdFactInterventionIdSelector2,
                    Func<TJsonInterventionProdFact, string> interventionProdFactIdSelector,
                    Func<TJsonInterventionPlotProdFact, string> interventionPlotProdFactIdSelector,
                    Func<TCompleteJsonInterventionProdFact, List<TJsonInterventionPlotProdFact>> interventionPlotProdFactSelector)
        where TJsonInterventionProdFact : class, new()
        where TJsonInterventionPlotProdFact : class, new()
        where TCompleteJsonInterventionProdFact : class, TJsonInterventionProdFact, new()
    {
        // Returns null both when the source list is null and when it holds no action for this
        // intervention, so callers see null rather than an empty list in either case.
        List<TCompleteJsonInterventionProdFact> completeJsonInterventionProdFacts;

        // Valeur du retour
        completeJsonInterventionProdFacts = null;

        // Récupérer les action généraliste de l'intervention du smartphone
        if (jsonInterventionProdFacts != null)
        {
            var interventionFacts = jsonInterventionProdFacts.Where(item => prodFactInterventionIdSelector.Invoke(item) == interventionId).ToList();
            if (interventionFacts.Any())
            {
                completeJsonInterventionProdFacts = new List<TCompleteJsonInterventionProdFact>();
                TCompleteJsonInterventionProdFact jsonCompleteInterventionProdFact;
                List<TJsonInterventionPlotProdFact> interventionPlotProdFacts;
                foreach (TJsonInterventionProdFact jsonInterventionProdFact in interventionFacts)
                {
                    jsonCompleteInterventionProdFact = ReflectionHelper.GetEntity<TJsonInterventionProdFact, TCompleteJsonInterventionProdFact>(jsonInterventionProdFact);

                    // Récupérer les résultats in situ relatifs à cette action généraliste
                    interventionPlotProdFacts = jsonInterventionPlotProdFacts.Where(item => plotProdFactInterventionIdSelector2.Invoke(item) == interventionId && interventionPlotProdFactIdSelector.Invoke(item) == interventionProdFactIdSelector.Invoke(jsonInterventionProdFact)).ToList();

                    interventionPlotProdFactSelector.Invoke(jsonCompleteInterventionProdFact).AddRange(interventionPlotProdFacts);

                    completeJsonInterventionProdFacts.Add(jsonCompleteInterventionProdFact);
                }
            }
        }
        return completeJsonInterventionProdFacts;
    }

    #endregion

    #region Méthodes privées

    /// <summary>
    /// Permet de charger les types de surface avec un cache memoire
    /// </summary>
    /// <param name="connect">Objet de connexion</param>
    /// <param name="businessResult">Résultat</param>
    /// <returns>Les types de surface</returns>
    private SurfaceKindCollection GetSurfaceKinds(Connect connect, out BusinessResult businessResult)
    {
        SurfaceKindFilter surfaceKindFilter;
        BusinessResult<SurfaceKindCollection> surfaceKindBusinessResult;

        // Valeur du retour
        businessResult = new BusinessResult();

        // Si première passage
        if (_surfaceKinds == null)
        {
            surfaceKindFilter = new SurfaceKindFilter();

            // Niveau d'info pour la synchronisation
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                // During a sync session the kinds are loaded with no extra info levels, and that
                // lighter collection is what stays cached for this instance.
                surfaceKindFilter.FilterInfoLevels = FilterInfoLevels.None;
            }

            // Charger les Types de surface
            surfaceKindBusinessResult = (new SurfaceKindDalService()).LoadSurfaceKinds(surfaceKindFilter, connect);
            // Violations are only reported on the loading call; cached calls return an empty
            // BusinessResult.
            businessResult.Merge(surfaceKindBusinessResult);

            _surfaceKinds = surfaceKindBusinessResult.Value;
        }

        return _surfaceKinds;
    }

    /// <summary>
    /// Permet de charger les types d'approvisionnement avec un cache memoire
    /// </summary>
    /// <param name="connect">Objet de connexion</param>
    private BusinessResult<SupplyKindCollection> GetSupplyKinds(Connect connect)
    {
        BusinessResult<SupplyKindCollection> businessResult;

        // Valeur du retour
        businessResult = new BusinessResult<SupplyKindCollection>();

        // The filter is built on every call but only used on the first load; later calls take the
        // cached list.
        SupplyKindFilter supplyKindFilter = new SupplyKindFilter();

        // Si première passage
        if (_supplyKinds == null)
        {
            // Niveau d'info pour la synchronisation
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                supplyKindFilter.FilterInfoLevels = FilterInfoLevels.None;
            }

            // Charger les Types d'approvisionnement
            businessResult = (new SupplyKindDalService()).LoadSupplyKinds(supplyKindFilter, connect);

            // The value is cached even when the load reported violations; if it is null, the next
            // call tries to load again.
            _supplyKinds = businessResult.Value;
        }
        else
        {
            // Renvoyer la liste stockée en cache
            businessResult.Value = _supplyKinds;
        }

        return businessResult;
    }

    /// <summary>
    /// Ajouter les lignes nécessaires dans la table SyncDeviceHistoryPCFormatEntity
    /// </summary>
    /// <param name="syncDeviceHistoryId">Id de la synchronisation</param>
    /// <param name="pcFormatNode">Identifiant métier du format</param>
    /// <param name="node">Node</param>
    /// <param name="connect">Objet de connexion</param>
    private static BusinessResult AddSyncDevicePCFormatEntity(Guid syncDeviceHistoryId, PCFormatNode pcFormatNode, string node, Connect connect)
    {
        string query;
        BusinessResult businessResult;
        Connect localConnect = null;

        // Both checks run before the transaction scope is opened, so a rejected argument leaves no
        // scope or connection behind.
        ParameterHelper.CheckNullParameter(syncDeviceHistoryId, "syncDeviceHistoryId");
        ParameterHelper.CheckNullParameter(node, "node");

        // Valeur du retour
        businessResult = new BusinessResult();
        using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
        // A SqlException is turned into a violation on businessResult instead of propagating; the
        // scope is then not completed, so the insert is rolled back when the scope is disposed.
        try
        {
            localConnect = DalHelper.GetConnectLocal(connect);

            // DomainId is not passed in by the caller; CreateDomainIdParameter supplies it, so
            // every row is written for the current domain, and IsPCFormatEntityExisting filters on
            // that same domain.
            query = @"INSERT INTO PV.SyncDeviceHistoryPCFormatEntity
                                ( 
                                SyncDeviceHistoryId,
                                DomainId,
                                PCFormatConcept,
                                PCFormatEntity
                                )
                                VALUES
                                ( 
                                @SyncDeviceHistoryId,
                                @DomainId,
                                @PCFormatConcept,
                                @PCFormatEntity
                                );";

            try
            {
                using (SqlCommand command = localConnect.CreateSqlCommand(query))
                {
                    // The command is new, so its parameter list is already empty here; clearing it
                    // changes nothing.
                    command.Parameters.Clear();

                    // Ajouter les parametres
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId", false));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                    // The concept is stored as the enum member name from ToString(), so renaming a
                    // PCFormatNode member changes the stored text and stops matching rows written
                    // before.
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PCFormatConcept", pcFormatNode.ToString(), false));
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@PCFormatEntity", node, false));

                    // Exécution
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException sqlException)
            {
                // Analyser l'exception
                new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
            }
        }
        finally
        {
            // Fermer la connexion
            DalHelper.DisposeConnectLocal(localConnect, connect);
        }

        // Testez si toutes les opérations sur le serveur/résultat se sont déroulées sans erreurs
        // et sans exceptions de base de données.
        if (!businessResult.HasViolations())
        {
            // Valider les changements, c'est-à-dire terminer l'interopération transactionnelle (Rollback ou Commit de la transaction)
            transactionScope.Complete();
        }

        return businessResult;
    }

    /// <summary>
    /// Suppression des Codes de états de synchronisation
    /// </summary>
    public BusinessResult DeletePCFormatConcept(Guid syncDeviceHistoryId, List<PCFormatNode> pcFormatNodes)
    {
        // Passing null as the connection lets the overload open its own local connection.
        return DeletePCFormatConcept(syncDeviceHistoryId, pcFormatNodes, null);
    }

    /// <summary>
    /// Test si les enregistrements données existent déjà
    /// </summary>
    /// <param name="syncDeviceHistoryId">Id de l'objet</param>
    /// <param name="pcFormatNodes">Code du PC Format</param>
    /// <param name="connect">Objet de connexion</param>
    /// <returns>Retourne un resultat avec Value à true si un enregistrement existe sinon Value à false</returns>
    public static BusinessResult<bool> IsPCFormatEntityExisting(Guid syncDeviceHistoryId, List<PCFormatNode> pcFormatNodes, Connect connect)
    {
        string query;
        BusinessResult<bool> businessResult;
        Connect localConnect = null;

        // Valeur du retour
        businessResult = new BusinessResult<bool>();
        using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
        // The connection is taken before the try, so if GetConnectLocal throws, the finally block
        // that disposes it is never reached for this call.
        localConnect = DalHelper.GetConnectLocal(connect);
        try
        {
            query = @"  IF EXISTS 
                                (
                                    SELECT 1 
                                    FROM PV.SyncDeviceHistoryPCFormatEntity 
                                    WHERE SyncDeviceHistoryId = @SyncDeviceHistoryId
                                    AND PCFormatConcept IN (SELECT code FROM @PCFormatConcepts)
                                    AND DomainId = @DomainId
                                )
                                    SELECT 1
                                ELSE
                                    SELECT 0
                                ;";

            using (SqlCommand command = localConnect.CreateSqlCommand(query))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId", false));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SyncDeviceHistoryId", syncDeviceHistoryId));
                // The concepts are sent as one table-valued parameter built from each PCFormatNode
                // name, which the query reads with IN (SELECT code ...); an empty list sends an
                // empty table, so nothing matches and the result is false.
                command.Parameters.Add(SqlQueryService.CreateStringTableParameter("@PCFormatConcepts", pcFormatNodes.Select(item => item.ToString()).ToList()));

                // ExecuteScalar returns the single row of the IF EXISTS batch, always 1 or 0, so
                // the cast to int holds; Value stays false when no row for this sync, domain and
                // any of the given concepts matches.
                if ((int)command.ExecuteScalar() == 1)
                {
                    businessResult.Value = true;
                }
            }

            // Testez si toutes les opérations sur le serveur/résultat se sont déroulées sans erreurs
            // et sans exceptions de base de données.
            if (!businessResult.HasViolations())
            {
                // Valider les changements, c'est-à-dire terminer l'interopération transactionnelle (Rollback ou Commit de la transaction)
                transactionScope.Complete();
            }
        }
        catch (SqlException sqlException)
        {
            // Analyser l'exception
            new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
        }
        finally
        {
            // Fermer la connexion
            DalHelper.DisposeConnectLocal(localConnect, connect);
        }

        return businessResult;
    }

    #endregion
}
