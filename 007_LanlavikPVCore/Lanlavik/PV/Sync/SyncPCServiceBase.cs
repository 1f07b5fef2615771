using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Sync
{
    /// <summary>
    /// Base des services de synchro d'une entité entre le serveur et un poste : chaque service dit comment charger,
    /// ajouter, modifier et supprimer ses entités, la base mène la synchro.
    /// Au chargement, les ajouts, les modifications puis les suppressions sont lus tour à tour (l'action du contexte
    /// de synchro dit aux requêtes quels changements lire), chacun seulement si les paramètres de la synchro le
    /// demandent ; hors synchro, le chargement rend toutes les entités comme ajoutées.
    /// À la mise à jour, avant d'écrire : le traitement propre au service, l'unicité des ajouts, les entités dont la
    /// ferme, le groupe de fermes ou une donnée liée a été supprimé (elles ne sont pas écrites et le client doit les
    /// supprimer), les ajouts qui doublonnent une entité existante (le client change leur id), les ajouts déjà
    /// présents (écrits en modification) et les modifications d'entités absentes (journalisées, non écrites).
    /// </summary>
    public abstract class SyncPCServiceBase<TEntity, TCollection, TKey, TSyncFilter, TFilter>
        : SyncServiceBase<TEntity, TCollection, TKey, TSyncFilter, TFilter, TFilter>, IDisposable
        where TCollection : ICollection<TEntity>, new()
        where TSyncFilter : SyncFilter
        where TFilter : FilterBase, new()
    {
        #region Définition de l'entité

        /// <summary>Table de l'entité ; null quand le service ne la donne pas.</summary>
        protected virtual string TableName
        {
            get { return null; }
        }

        /// <summary>Colonne clé de la table de l'entité.</summary>
        protected virtual string TableKey
        {
            get { return "Id"; }
        }

        private static readonly PropertyInfo IdProperty = typeof(TEntity).GetProperty("Id");

        /// <summary>Id de l'entité : sa propriété Id.</summary>
        protected virtual TKey GetEntityId(TEntity entity)
        {
            if (IdProperty == null)
            {
                throw new InvalidOperationException(typeof(TEntity).Name + " has no Id: GetEntityId must be overridden.");
            }
            return (TKey)IdProperty.GetValue(entity);
        }

        #endregion

        #region Accès aux données

        /// <summary>Entités à envoyer au poste ; un service qui ne fait que recevoir (les inventaires d'appro) n'en envoie aucune.</summary>
        protected virtual BusinessResult<TCollection> LoadEntities(TFilter filter)
        {
            return new BusinessResult<TCollection> { Value = new TCollection() };
        }

        /// <summary>Writes the added entities; a download-only sync (the farming practices) writes none.</summary>
        protected virtual BusinessResult AddEntities(TCollection addedEntities, TFilter filter)
        {
            return new BusinessResult();
        }

        /// <summary>Writes the updated entities; a download-only sync writes none.</summary>
        protected virtual BusinessResult UpdateEntities(TCollection updatedEntities, TFilter filter)
        {
            return new BusinessResult();
        }

        protected virtual BusinessResult DeleteEntities(List<TKey> deletedEntityIds, TFilter filter)
        {
            return new BusinessResult();
        }

        /// <summary>Remplace dans les données liées les ids changés (ancien id, id gardé).</summary>
        protected virtual BusinessResult SwitchEntities(Dictionary<TKey, TKey> switchedEntityIds, TFilter filter)
        {
            return new BusinessResult();
        }

        #endregion

        #region Gestion des conflits

        protected virtual void TreatmentBeforeConflictManagement(TFilter filter, TCollection addedEntities, TCollection updatedEntities, List<TKey> deletedEntityIds, Dictionary<TKey, TKey> switchedEntityIds, BusinessResult<UpdateDataResult<TCollection, TKey>> br)
        {
        }

        /// <summary>Les entités ajoutées à garder ; null : toutes.</summary>
        protected virtual BusinessResult<TCollection> CheckUnicity(TCollection entities)
        {
            return new BusinessResult<TCollection>();
        }

        /// <summary>Ids des entités dont la ferme a été supprimée.</summary>
        protected virtual BusinessResult<List<TKey>> CheckDeletedFarms(TCollection entities)
        {
            return new BusinessResult<List<TKey>> { Value = new List<TKey>() };
        }

        /// <summary>Ids des entités dont le groupe de fermes a été supprimé.</summary>
        protected virtual BusinessResult<List<TKey>> CheckDeletedFarmGroups(TCollection entities)
        {
            return new BusinessResult<List<TKey>> { Value = new List<TKey>() };
        }

        /// <summary>Ids des entités dont une donnée liée a été supprimée.</summary>
        protected virtual BusinessResult<List<TKey>> CheckLinkedData(TCollection entities)
        {
            return new BusinessResult<List<TKey>> { Value = new List<TKey>() };
        }

        /// <summary>Ajouts qui doublonnent une entité existante : id du client, id gardé.</summary>
        protected virtual BusinessResult<Dictionary<TKey, TKey>> CheckSwitchableEntities(TCollection entities)
        {
            return new BusinessResult<Dictionary<TKey, TKey>> { Value = new Dictionary<TKey, TKey>() };
        }

        /// <summary>Ids des entités déjà présentes.</summary>
        protected virtual List<TKey> GetExistingIds(TCollection entities, BusinessResult br)
        {
            return new List<TKey>();
        }

        /// <summary>Ids des entités absentes.</summary>
        protected virtual List<TKey> GetUnexistingIds(TCollection entities, BusinessResult br)
        {
            return new List<TKey>();
        }

        /// <summary>Journalise les entités modifiées sur le client et absentes ici.</summary>
        protected virtual BusinessResult LogUnexistingData(IEnumerable<TEntity> entities, IEnumerable<TKey> ids)
        {
            return new BusinessResult();
        }

        #endregion

        #region Synchro

        protected override BusinessResult<LoadDataResult<TCollection, TKey>> LoadData(TFilter filter)
        {
            var br = new BusinessResult<LoadDataResult<TCollection, TKey>>
            {
                Value = new LoadDataResult<TCollection, TKey>
                {
                    AddedEntities = new TCollection(),
                    UpdatedEntities = new TCollection(),
                    DeletedEntityIds = new List<TKey>()
                }
            };

            SyncContext syncContext = SyncContext ?? SyncSqlQueryService.CurrentSyncContext;
            if (syncContext == null)
            {
                BusinessResult<TCollection> loaded = LoadEntities(filter);
                br.Merge(loaded);
                br.Value.AddedEntities = loaded.Value ?? new TCollection();
                return br;
            }

            SyncAction previousAction = syncContext.SyncAction;
            SyncMessageParameters parameters = syncContext.Parameters;
            try
            {
                if (parameters == null || parameters.LoadAddedEntities)
                {
                    br.Value.AddedEntities = LoadChanges(SyncAction.Create, syncContext, filter, br);
                }
                if (br.IsSuccess && (parameters == null || parameters.LoadUpdatedEntities))
                {
                    br.Value.UpdatedEntities = LoadChanges(SyncAction.Update, syncContext, filter, br);
                }
                if (br.IsSuccess && (parameters == null || parameters.LoadDeletedEntities))
                {
                    br.Value.DeletedEntityIds = LoadChanges(SyncAction.Delete, syncContext, filter, br).Select(GetEntityId).ToList();
                }
            }
            finally
            {
                syncContext.SyncAction = previousAction;
            }
            return br;
        }

        private TCollection LoadChanges(SyncAction syncAction, SyncContext syncContext, TFilter filter, BusinessResult br)
        {
            syncContext.SyncAction = syncAction;
            BusinessResult<TCollection> loaded = LoadEntities(filter);
            br.Merge(loaded);
            return loaded.Value ?? new TCollection();
        }

        public override BusinessResult<UpdateDataResult<TCollection, TKey>> UpdateData(TFilter filter, TCollection addedEntities, TCollection updatedEntities, List<TKey> deletedEntityIds, Dictionary<TKey, TKey> switchedEntityIds)
        {
            var br = new BusinessResult<UpdateDataResult<TCollection, TKey>>
            {
                Value = new UpdateDataResult<TCollection, TKey>
                {
                    EntitiesToAdd = new TCollection(),
                    EntitiesToUpdate = new TCollection(),
                    EntityIdsToDelete = new List<TKey>(),
                    EntityIdsToSwitch = new Dictionary<TKey, TKey>(),
                    SynchronizedElementsInfos = new SynchronizedElementsInfos()
                }
            };

            TreatmentBeforeConflictManagement(filter, addedEntities, updatedEntities, deletedEntityIds, switchedEntityIds, br);

            // Unicité des ajouts
            if (br.IsSuccess && addedEntities.Count > 0)
            {
                BusinessResult<TCollection> unicity = CheckUnicity(addedEntities);
                br.Merge(unicity);
                if (unicity.Value != null)
                {
                    addedEntities = unicity.Value;
                }
            }

            // Entités dont la ferme, le groupe de fermes ou une donnée liée n'existe plus : le client les supprime
            var written = new TCollection();
            foreach (TEntity entity in addedEntities.Concat(updatedEntities))
            {
                written.Add(entity);
            }
            if (br.IsSuccess && written.Count > 0)
            {
                var rejectedIds = new HashSet<TKey>();
                foreach (BusinessResult<List<TKey>> check in new[] { CheckDeletedFarms(written), CheckDeletedFarmGroups(written), CheckLinkedData(written) })
                {
                    // Les violations d'un contrôle disent ce qui est rejeté, elles ne font pas échouer la synchro.
                    if (check.Value != null)
                    {
                        rejectedIds.UnionWith(check.Value);
                    }
                    else
                    {
                        br.Merge(check);
                    }
                }
                if (rejectedIds.Count > 0)
                {
                    addedEntities = Without(addedEntities, rejectedIds);
                    updatedEntities = Without(updatedEntities, rejectedIds);
                    br.Value.EntityIdsToDelete.AddRange(rejectedIds);
                }
            }

            // Ajouts qui doublonnent une entité existante : le client prend l'id gardé
            if (br.IsSuccess && addedEntities.Count > 0)
            {
                BusinessResult<Dictionary<TKey, TKey>> switchable = CheckSwitchableEntities(addedEntities);
                br.Merge(switchable);
                if (switchable.Value != null && switchable.Value.Count > 0)
                {
                    addedEntities = Without(addedEntities, new HashSet<TKey>(switchable.Value.Keys));
                    foreach (KeyValuePair<TKey, TKey> item in switchable.Value)
                    {
                        br.Value.EntityIdsToSwitch[item.Key] = item.Value;
                        switchedEntityIds[item.Key] = item.Value;
                    }
                }
            }

            // Ajouts déjà présents : écrits en modification ; modifications d'entités absentes : journalisées
            if (br.IsSuccess && addedEntities.Count > 0)
            {
                var existingIds = new HashSet<TKey>(GetExistingIds(addedEntities, br) ?? new List<TKey>());
                if (existingIds.Count > 0)
                {
                    foreach (TEntity entity in addedEntities.Where(item => existingIds.Contains(GetEntityId(item))))
                    {
                        updatedEntities.Add(entity);
                    }
                    addedEntities = Without(addedEntities, existingIds);
                }
            }
            if (br.IsSuccess && updatedEntities.Count > 0)
            {
                var unexistingIds = new HashSet<TKey>(GetUnexistingIds(updatedEntities, br) ?? new List<TKey>());
                if (unexistingIds.Count > 0)
                {
                    br.Merge(LogUnexistingData(updatedEntities.Where(item => unexistingIds.Contains(GetEntityId(item))).ToList(), unexistingIds));
                    updatedEntities = Without(updatedEntities, unexistingIds);
                }
            }

            // Écriture
            if (br.IsSuccess && switchedEntityIds.Count > 0)
            {
                br.Merge(SwitchEntities(switchedEntityIds, filter));
            }
            if (br.IsSuccess && addedEntities.Count > 0)
            {
                br.Merge(AddEntities(addedEntities, filter));
            }
            if (br.IsSuccess && updatedEntities.Count > 0)
            {
                br.Merge(UpdateEntities(updatedEntities, filter));
            }
            if (br.IsSuccess && deletedEntityIds.Count > 0)
            {
                br.Merge(DeleteEntities(deletedEntityIds, filter));
            }

            br.Value.SynchronizedElementsInfos.AddedEntitiesCount = addedEntities.Count;
            br.Value.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntities.Count;
            br.Value.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIds.Count;
            return br;
        }

        private TCollection Without(TCollection entities, HashSet<TKey> ids)
        {
            var kept = new TCollection();
            foreach (TEntity entity in entities)
            {
                if (!ids.Contains(GetEntityId(entity)))
                {
                    kept.Add(entity);
                }
            }
            return kept;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }

    /// <summary>
    /// Service de synchro d'une entité d'id Guid : la présence des entités se lit dans leur table (TableName, colonne Id).
    /// </summary>
    public abstract class SyncPCServiceBase<TEntity, TCollection, TFilter> : SyncPCServiceBase<TEntity, TCollection, Guid, SyncFilter, TFilter>
        where TCollection : ICollection<TEntity>, new()
        where TFilter : FilterBase, new()
    {
        protected override List<Guid> GetExistingIds(TCollection entities, BusinessResult br)
        {
            if (TableName == null)
            {
                return new List<Guid>();
            }
            return new CommonRuleService().GetExistingIds(entities.Select(GetEntityId).ToList(), TableName, TableKey, null, br) ?? new List<Guid>();
        }

        protected override List<Guid> GetUnexistingIds(TCollection entities, BusinessResult br)
        {
            if (TableName == null)
            {
                return new List<Guid>();
            }
            return new CommonRuleService().GetUnexistingIds(entities.Select(GetEntityId).ToList(), TableName, TableKey, null, br) ?? new List<Guid>();
        }
    }

    /// <summary>
    /// Service de synchro vers les postes au format PC, qui mène lui-même le chargement et la mise à jour
    /// (LoadData, UpdateData) sans les étapes d'une entité de la base générique.
    /// </summary>
    public abstract class SyncPCServiceBase : SyncServiceBase
    {
    }
}
