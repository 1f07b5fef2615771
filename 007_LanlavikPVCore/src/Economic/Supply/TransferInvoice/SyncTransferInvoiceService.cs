using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
  /// <summary>
  /// Classe <c>SyncTransferInvoiceService.cs</c>.<br/>
  /// Service associé à la synchronisation de l'entité TransferInvoice.
  /// </summary>
  public class SyncTransferInvoiceService : SyncPCServiceBase<Common.Economic.Supply.TransferInvoice.TransferInvoice, List<Common.Economic.Supply.TransferInvoice.TransferInvoice>, FilterBase>, ISyncTransferInvoiceService
  {
    /// <summary>
    /// Ajoute les filtres qui concernent la table Core.CT : TransferInvoice
    /// </summary>
    /// <param name="syncContext">Contexte de synchronisation.</param>
    /// <returns>Retourne la requête de filtre de l'entité</returns>
    public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
    {
      // The farm group filter applies to PV.Farm, which relies on the join built in AddJoinCTTable
      // being present in the same query.
      return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Farm", false);
    }

    /// <summary>
    /// Jointure qui concerne la table Core.CT : TransferInvoice
    /// </summary>
    /// <param name="syncContext">Contexte de synchronisation</param>
    /// <returns>Retourne la jointure</returns>
    public static string AddJoinCTTable(SyncContext syncContext)
    {
      // The join matches on both FarmId and DomainId, so a transfer invoice is kept only when its
      // source farm exists in the same domain; invoices are filtered by the source farm, not the
      // destination.
      return "   INNER JOIN PV.Farm ON (PV.Farm.FarmId = PV.TransferInvoice.SourceFarmId AND PV.Farm.DomainId = PV.TransferInvoice.DomainId)";
    }

    #region // Méthodes protected override

    /// <summary>
    /// Ajout des entités à insérer dans la base de données de synchronisation.
    /// </summary>
    /// <param name="addedEntities">La liste des entités à ajouter.</param>
    /// <param name="filter">Contexte de synchronisation.</param>
    /// <returns>Résultat de l'opération.</returns>
    protected override BusinessResult AddEntities(List<Common.Economic.Supply.TransferInvoice.TransferInvoice> addedEntities, FilterBase filter)
    {
      var dal = new TransferInvoiceDAL();
      // The DAL's BusinessResult is returned as is, so errors raised by Add reach the caller
      // rather than being thrown.
      dal.Add(addedEntities);
      return dal.BR;
    }

    /// <summary>
    /// Suppression des entités à supprimer dans la base de données  de synchronisation.
    /// </summary>
    /// <param name="deletedEntityIds">La liste des ids des entités à supprimer.</param>
    /// <param name="filter">Contexte de synchronisation.</param>
    /// <returns>Résultat de l'opération.</returns>
    protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, FilterBase filter)
    {
      var dal = new TransferInvoiceDAL();
      dal.Delete(deletedEntityIds);
      return dal.BR;
    }

    /// <summary>
    /// Récupération de la liste complète des données en base de données PC pour faire la synchronisation.
    /// </summary>
    /// <param name="filter">Contexte de synchronisation.</param>
    /// <returns>Retourne la liste des entités à synchroniser.</returns>
    protected override BusinessResult<List<Common.Economic.Supply.TransferInvoice.TransferInvoice>> LoadEntities(FilterBase filter)
    {
      var ret = new BusinessResult<List<Common.Economic.Supply.TransferInvoice.TransferInvoice>>();
      var dal = new TransferInvoiceDAL();
      // A null first argument loads every transfer invoice with no restriction; only the requested
      // info levels narrow what is read.
      var full = dal.Load(null, null, filter.FilterInfoLevels);
      // The DAL result is merged before Value is set, so errors from the load travel with the
      // list, which may still be returned.
      ret.Merge(dal.BR);
      ret.Value = full;
      return ret;
    }

    /// <summary>
    /// Mise à jour des entités à mettre à jour dans la base de données de synchronisation.
    /// </summary>
    /// <param name="updatedEntities">La liste des entités à mettre à jour.</param>
    /// <param name="filter">Contexte de synchronisation.</param>
    /// <returns>Résultat de l'opération.</returns>
    protected override BusinessResult UpdateEntities(List<Common.Economic.Supply.TransferInvoice.TransferInvoice> updatedEntities, FilterBase filter)
    {
      var dal = new TransferInvoiceDAL();
      dal.Update(updatedEntities);
      return dal.BR;
    }

    /// <summary>
    /// Vérifie si les exploitations des entités à synchroniser ont été supprimées.
    /// </summary>
    /// <param name="entities">La liste d'entités à vérifier</param>
    /// <returns>BusinessResult contenant les entités rejetées.</returns>
    protected override BusinessResult<List<Guid>> CheckDeletedFarms(List<Common.Economic.Supply.TransferInvoice.TransferInvoice> entities)
    {
      return new SyncTransferInvoiceRuleService().CheckDeletedFarms(entities);
    }
    
    /// <summary>
    /// Vérifie si des données liées existent pour les entités à synchroniser.
    /// </summary>
    /// <param name="entities">La liste d'entités à vérifier</param>
    /// <returns>BusinessResult contenant les entités rejetées.</returns>
    protected override BusinessResult<List<Guid>> CheckLinkedData(List<Common.Economic.Supply.TransferInvoice.TransferInvoice> entities)
    {
      // Value starts as an empty list so that AddRange works and callers always get a list, even
      // when nothing is rejected.
      var businessResultEntities = new BusinessResult<List<Guid>> { Value = new List<Guid>() };

      var commonRule = new CommonRule();

      var businessResult = new SyncTransferInvoiceRuleService().CheckLinkedData(entities);

      // The rejected list stays empty when there are no violations, so Value is never null for the
      // caller.
      if(businessResult.HasViolations())
      {
        // Fusion du BusinessResult
        businessResultEntities.Merge(businessResult);
        // Only violations of kind DescriptionDataDeleted add ids to the rejected list; other
        // violations are still merged into the result but reject no entity.
        businessResultEntities.Value.AddRange(commonRule.GetViolatedEntityIds(businessResult, "Id", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted));
      }
      
      return businessResultEntities;
    }

    /// <summary>
    /// Log les entités inconnues
    /// </summary>
    /// <param name="entities">Les entités de synchro</param>
    /// <param name="ids">Les ids d'entités inconnus</param>
    /// <returns>Résultat de l'opération.</returns>
    protected override BusinessResult LogUnexistingData(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> entities, IEnumerable<Guid> ids)
    {
      var businessResult = new BusinessResult();

      // An empty or null id list yields an empty result with no messages, so callers need not
      // check before calling.
      if (ids.IsNotNullOrEmpty())
      {
        foreach (var unExistingId in ids)
        {
          // First throws if an id in ids has no matching entity, so every id passed in must belong
          // to an entity in entities; a missing one aborts the loop and no message is returned for
          // the ids still to come.
          var item = entities.First(item => item.Id == unExistingId);

          new SyncTransferInvoiceRuleService().AddBusinessSyncMessage(
            item,
            new SyncMessageParameters 
            {
              MessageId = "Core.Economic.Supply.TransferInvoice.Message.GenericTransferInvoiceSyncMessage",
              ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
            },
            null,
            businessResult);
        }
      }

      return businessResult;
    }
    
    #endregion
  }
}
