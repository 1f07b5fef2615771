using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.SheetDataSource;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Lanlavik.Data.BusinessErrorKindsPV;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
	using SheetDataSource = Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource;

	/// <summary>
	/// Service gérant la persistence des entités SheetDataSource
	/// </summary>
	public class SheetDataSourceService : ServiceBase, Lanlavik.PV.Common.Map.Config.SheetDataSource.ISheetDataSourceService
	{
		/// <summary>
		/// Ajout d'une liste d'entités SheetDataSource
		/// </summary>
		/// <param name="addedEntities">Liste d'entités à ajouter</param>
		/// <returns>Toutes informations liées au résultat de l'opération (incluant l'identifiant généré pour l'élément ajouté)</returns>
		public BusinessResult Add(IList<SheetDataSource> addedEntities)
		{
			BusinessResult BR = new BusinessResult();
			new SheetDataSourceDalService().Add(addedEntities, BR);

			return BR;
		}

		/// <summary>
		/// Supprimer les objets spécifiés
		/// </summary>
		/// <param name="deletedEntities">Liste des objets à détruire</param>
		/// <returns>Toutes informations liées au résultat de l'opération</returns>
		public BusinessResult Delete(IList<SheetDataSource> deletedEntities)
		{
			BusinessResult BR = new BusinessResult();
                        // Deletion is refused as a whole if any source is still used by a sheet;
                        // nothing is deleted in that case.
                        BR.Merge(new SheetDataSourceRuleService().CheckDelete(deletedEntities));

                        if (BR.IsSuccess)
                        {
                                new SheetDataSourceDalService().Delete(deletedEntities.Select(item => item.Id).ToList(), BR);
                        }

                        return BR;
		}

		/// <summary>
		/// Chargement de données
		/// </summary>
		public BusinessResult<List<SheetDataSource>> Load()
		{
			BusinessResult<List<SheetDataSource>> ret = new BusinessResult<List<SheetDataSource>>();
                        // An empty filter is passed, so the rights and level are those of
                        // FilterBase defaults.
                        ret.Value = new SheetDataSourceDalService().LoadNoSync(new FilterBase(), ret);
                        return ret;
		}


		/// <summary>
		/// Mise à jour d'une liste d'entité
		/// </summary>
		/// <param name="updatedEntities">Liste des entités à mettre à jour</param>
		/// <returns>Toutes informations liées au résultat de l'opération</returns>
		public BusinessResult Update(IList<SheetDataSource> updatedEntities)
		{
			BusinessResult br = new BusinessResult();
			// A null connection makes this session the one that opens the transaction, and the
			// check and the update share it.
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, br))
			{
                                // The rule service reads the stored formats through the same
                                // connection, so the comparison sees the state the update will
                                // change.
                                new SheetDataSourceRuleService() { Conn = session.Connection }.CheckUpdate(updatedEntities, br);
                                if (!br.IsSuccess)
                                {
                                        // The session is completed even on a rule failure; nothing
                                        // has been written at this point.
                                        session.Complete();
                                        return br;
                                }

                                // The write runs only after the check passed, on the same
                                // connection.
                                new SheetDataSourceDalService() { Connect = session.Connection }
                                    .Update(updatedEntities, br);

                                if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return br;
		}

	}

	/// <summary>
	/// Service permettant la synchronisation d'entités SheetDataSource
	/// </summary>	
	public class SyncSheetDataSourceService : Lanlavik.PV.Sync.SyncPCServiceBase<SheetDataSource, List<SheetDataSource>, FilterBase>, Lanlavik.PV.Common.Map.Config.SheetDataSource.ISyncSheetDataSourceService
	{
		#region Propriétés de classes finales abstraites

		/// <summary>
		/// Nom de la table synchronisée
		/// </summary>
		protected override string TableName
		{
			get { return "PV.SheetDataSource_User"; }
		}

		/// <summary>
		/// Nom de la colonne indexée
		/// </summary>
		protected override string TableKey
		{
			get { return "Id"; }
		}

		#endregion

		#region Méthodes de classes finales abstraites

		/// <summary>
		///  Ajout de SheetDataSources
		/// </summary>
		/// <param name="addedEntities">Liste des SheetDataSources</param>
		protected override BusinessResult AddEntities(List<SheetDataSource> addedEntities, FilterBase filter)
		{
			BusinessResult br = new BusinessResult();

			new SheetDataSourceDalService().Add(addedEntities, br);

			return br;
		}

		/// <summary>
		/// Supprimer SheetDataSources
		/// </summary>
		/// <param name="deletedEntityIds">Liste des ID SheetDataSources</param>
		protected override BusinessResult DeleteEntities(List<System.Guid> deletedEntityIds, FilterBase filter)
		{
			BusinessResult br = new BusinessResult();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
			{
                                // Sheet references to these sources are cleared first, in the same
                                // session, so deleting the sources does not leave sheets pointing
                                // at them.
                                Sheet.SheetDalService.ClearUserSheetDataSource(deletedEntityIds, session.Connection, br);


                                new SheetDataSourceDalService() { Connect = session.Connection }.Delete(deletedEntityIds, br);
                                // Both steps are committed together only if neither recorded an
                                // error.
                                if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return br;
		}

		/// <summary>
		///  Chargement de SheetDataSources
		/// </summary>
		/// <param name="filter">Filtre de chargement de SheetDataSources</param>
		protected override BusinessResult<List<SheetDataSource>> LoadEntities(FilterBase filter)
		{
			BusinessResult<List<SheetDataSource>> br = new BusinessResult<List<SheetDataSource>>();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
			{
				SheetDataSourceDalService dal = new SheetDataSourceDalService();
				dal.Connect = session.Connection;

				// The action comes from the ambient sync context, which must be set before this is
				// called.
				Lanlavik.PV.Common.Sync.SyncAction action = Lanlavik.PV.Common.Sync.SyncSqlQueryService.CurrentSyncContext.SyncAction;
				switch (action)
				{
					case Lanlavik.PV.Common.Sync.SyncAction.Full:
					case Lanlavik.PV.Common.Sync.SyncAction.Incremental:
						{
							br.Value = dal.GetAddedOrUpdatedSync(filter.SyncFilter, br);
							break;
						}
					case Lanlavik.PV.Common.Sync.SyncAction.Delete:
						{
							// For a delete pass only ids are sent, wrapped in bare entities with
							// only Id set.
							br.Value = new List<SheetDataSource>();
							List<System.Guid> ids = dal.GetDeletedSync(filter.SyncFilter, br);
							foreach (System.Guid id in ids)
							{
								br.Value.Add(new SheetDataSource()
								{
									Id = id
								});
							}
							break;
						}
					// From the PC, entities are loaded directly by the ids the sync filter asks
					// for.
					case Lanlavik.PV.Common.Sync.SyncAction.FromPC:
						{
							FilterBase df;
							df = MakeFilter(filter.SyncFilter);

							br.Value = dal.LoadNoSync(df, br);
							break;
						}
					default:
						{
							// Any other action is not handled and raises NotSupportedException.
							throw new System.NotSupportedException();
						}
				}
				if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return br;
		}

		static FilterBase MakeFilter(SyncFilter src)
		{
			FilterBase dest = new FilterBase();
			dest.DefaultFilterSettings = new DefaultFilterSettings();
			// Company, farm and farm group restrictions are cleared and the threshold ignored, so
			// the load depends only on the ids given.
			dest.DefaultFilterSettings.CompanyIds = null;
			dest.DefaultFilterSettings.FarmIds = null;
			dest.DefaultFilterSettings.FarmGroupIds = null;
			dest.RespectThreshold = false;
			// With no ids to load, Ids stays unset on the filter.
			if (src.IdsToLoad != null)
			{
				dest.Ids = new System.Collections.Generic.HashSet<System.Guid>(src.IdsToLoad);
			}

			return dest;
		}

		/// <summary>
		///  Modifier SheetDataSources
		/// </summary>
		/// <param name="updatedEntities">Liste des SheetDataSources modifiés</param>
		protected override BusinessResult UpdateEntities(List<SheetDataSource> updatedEntities, FilterBase filter)
		{
			BusinessResult br = new BusinessResult();

			new SheetDataSourceDalService().Update(updatedEntities, br);

			return br;
		}
        #endregion
    }
}
