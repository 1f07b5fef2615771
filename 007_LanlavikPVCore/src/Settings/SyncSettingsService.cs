/*
 * Pushes client-level settings between client and server for sync calls, over about twenty-five
 * settings types. LoadData runs LoadSettings twice with the same filter. The first run has the
 * shared CurrentSyncContext set to ServerToClient and fills the added list; the second has it set
 * to ClientToServer and fills the updated list. UpdateData sets that same shared context and the
 * caller kind, then may delete default filter settings for the current third. It then sorts the
 * added items by type, diverts any whose ids already exist or that fail a unicity check into the
 * update list, inserts the rest, and finally sorts and saves the update list. Every save after the
 * first is skipped once the shared BusinessResult stops reporting success.
 */
namespace Lanlavik.PV.Core.Settings
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Lanlavik.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Action;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Supply.Fertilizer;
	using Lanlavik.PV.Common.Supply.OtherSupply;
	using Lanlavik.PV.Common.Supply.Phyto;
	using Lanlavik.PV.Common.Supply.Seed;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.Third.Farm;
	using Lanlavik.PV.Sync;
	using Lanlavik.PV.Engine.Printing.PrintingSettingsService;

	/// <summary>
	/// SyncSettingsService
	/// </summary>
	public class SyncSettingsService : SyncServiceBase, ISyncSettingsService
	{
		#region Public Methods

		/// <summary>
		/// Méthode LoadData
		/// </summary>
		/// <param name="syncContext">syncContext</param>
		/// <param name="addedEntities">addedEntities</param>
		/// <param name="updatedEntities">updatedEntities</param>
		/// <param name="deletedEntityIds">deletedEntityIds</param>
		/// <param name="businessResult">businessResult</param>
		/// <returns>businessResult</returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			// syncContext is checked first because it is read straight away, both for the filter's
			// Parameters and as the shared CurrentSyncContext that the loaders run under.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			// Init.
			addedEntities = new SettingsBaseCollection();
			// The out parameters are assigned before any work, so each of them has a value on
			// return. addedEntities and updatedEntities are replaced by the two loads below.
			updatedEntities = new SettingsBaseCollection();
			// Nothing adds to this list later in the method, so callers always receive an empty
			// Guid list for deletions from LoadData.
			deletedEntityIds = new List<System.Guid>();
			// This result exists so that GetCurrentThird has somewhere to record problems. It is
			// then replaced by the out value of each LoadSettings call, so what the caller finally
			// receives is the result of the second load.
			businessResult = new BusinessResult();
			// One filter object serves both loads. It limits them to client-level settings and
			// carries the caller's sync parameters, so the two passes filter identically and
			// differ only in the SyncAction set on the shared context.
			FilterBase filterSettings = new FilterBase()
			{
				FilterInfoLevels = FilterInfoLevels.LevelClientSettings,
				SyncFilter = syncContext.Parameters
			};

			// Préparation du contexte de synchronisation.
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// The current third is read once and handed to every loader. It is nullable:
			// LoadSettings passes it on unchanged to most loaders and turns a missing value into
			// Guid.Empty only for the map printing loader.
			System.Guid? thirdId = PVContextService.GetCurrentThird(null, businessResult);

			// Ajouts.
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ServerToClient;
			// LoadSettings takes no sync action argument. The only thing that separates this call
			// from the next one is the SyncAction written on the shared CurrentSyncContext just
			// before it, so the order "set the action, then load" must be kept. When DataKind is
			// Package, LoadSettings loads nothing and both lists come back empty.
			addedEntities = LoadSettings(syncContext.DataKind, filterSettings, thirdId, out businessResult);

			// Mises à jour/Suppressions.
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ClientToServer;
			// These are the same loaders with the same filter and third, now under ClientToServer.
			// The context keeps this action after the method returns.
			updatedEntities = LoadSettings(syncContext.DataKind, filterSettings, thirdId, out businessResult);

			// Nettoyage
			syncContext.LastAddedEntityId = null;
			// The three Last*EntityId markers are cleared on the context before it goes back to
			// the caller, so it leaves this service without any of them set.
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			// The caller gets back the context with its markers cleared and its SyncAction set to
			// ClientToServer by the second load.
			return syncContext;
		}

		/// <summary>
		/// Méthode UpdateData
		/// </summary>
		/// <param name="syncContext">syncContext</param>
		/// <param name="addedEntities">addedEntities</param>
		/// <param name="updatedEntities">updatedEntities</param>
		/// <param name="deletedEntityIds">deletedEntityIds</param>
		/// <param name="switchedEntityIds">switchedEntityIds</param>
		/// <param name="businessResult">businessResult</param>
		/// <returns>UpdateDataResult</returns>
		public override UpdateDataResult UpdateData(
			SyncContext syncContext
			, IEnumerable addedEntities
			, IEnumerable updatedEntities
			, IEnumerable deletedEntityIds
			, Dictionary<object, object> switchedEntityIds
			, out BusinessResult businessResult)
		{
			// These four arguments are dereferenced below without any further null test.
			// switchedEntityIds is neither checked nor read anywhere in this method.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			// A single result gathers the outcome of every step. The deletion and additions guards
			// test HasViolations, and each later save tests IsSuccess, so one failure merged in
			// here skips every settings type still to come.
			businessResult = new BusinessResult();

			// This list is shared by the per-type blocks of the additions pass. Each block assigns
			// it from its own GetExistingIds call before reading it.
			System.Collections.Generic.List<System.Guid> existingIds;
			// Receives the result reported by each SaveAllClientLevelsSettings call. It is merged
			// into businessResult right after the call, which is what lets the next block's
			// IsSuccess guard notice a failure.
			BusinessResult otherBusinessResult;

			// Used to pull out the SettingsId of every entity that a check result flags with a
			// given error kind; those ids decide which items are diverted or dropped.
			CommonRule commonRule = new CommonRule();
			FilterBase filterBase = new FilterBase { FilterInfoLevels = FilterInfoLevels.LevelClientSettings };
			// Cast is deferred. No element is converted until Any runs in the deletion guard, and
			// a non-Guid element would throw at that point.
			IEnumerable<System.Guid> deletedIds = deletedEntityIds.Cast<System.Guid>();
			// Building the collection enumerates the cast sequence, so an added entity that is not
			// a SettingsBase throws here, before any database work starts.
			SettingsBaseCollection addSettings = new SettingsBaseCollection(addedEntities.Cast<SettingsBase>());
			// This collection starts with the caller's updates. The additions pass appends every
			// added item it diverts to it, and the updates pass then saves everything it holds.
			SettingsBaseCollection updateSettings = new SettingsBaseCollection(updatedEntities.Cast<SettingsBase>());
			// This instance serves the linked-data check and the document kind and printing
			// unicity checks. The action domain, action user, default filter unicity and plot user
			// checks are static calls on the same class.
			SettingsRuleService settingsRuleService = new SettingsRuleService();
			// Returned unchanged unless duplicate default filters turn up among the additions, in
			// which case EntityIdsToDelete is set.
			UpdateDataResult updateDataResult = new UpdateDataResult();


			// On prepare le syncContext 
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// The caller kind stays at SynchroApi for the whole update and is set back to Default
			// just before the method returns.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.SynchroApi;

			// Suppression des filtres par défaut
			if (!businessResult.HasViolations() && deletedIds.Any())
			{
				// Deletion starts only when at least one deleted id was sent, but the ids
				// themselves are not passed on. The lookup writes into businessResult, and the
				// IsSuccess test below reads that.
				System.Guid? currentThirdId = PVContextService.GetCurrentThird(null, businessResult);

				if (businessResult.IsSuccess)
				{
					// The delete list holds a single element, the current third's id read through
					// Value, so what gets removed depends on the third and not on the ids the
					// caller sent.
					DefaultFilterSettingsDalService defaultFilterSettingsDalService = new DefaultFilterSettingsDalService();

					defaultFilterSettingsDalService.Delete(new System.Collections.Generic.List<System.Guid>() { currentThirdId.Value }, null, businessResult);
				}
			}

			// On traite les ajouts
			if (!businessResult.HasViolations() && addSettings.Any())
			{
				// On lance une synchonisation en mode ServerToClient pour les objets 
				// qui n'ont pas encore d'identifiant côté serveur
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ServerToClient;

				// One bucket per settings type. The type tests below fill them, and each is then
				// checked and saved with its own DAL service. The order of the blocks below fixes
				// the order of inserts, and a failure stops all later types.
				SettingsBaseCollection botanicalSpeciesSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection unitSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection diagnosisDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection defaultFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection farmFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection fertilizerFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection phytoFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection seedFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection otherSupplyFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection parcelsGenerationSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection attractionSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection fertiFormSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection documentKindSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection printingSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection syncSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection groupPrintingSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection exchangeExportSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapPrintingSettingsCollection = new SettingsBaseCollection();

				// Composition des listes
				foreach (SettingsBase _addedSetting in addSettings)
				{
					// The tests form an else-if chain, so each added item goes into at most one
					// bucket: the first whose type it matches. An added item whose type is none of
					// these is silently left out and never saved.
					if (_addedSetting is BotanicalSpeciesSettings)
					{
						botanicalSpeciesSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is UnitSettings)
					{
						unitSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is ActionDomainSettings)
					{
						actionDomainSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is DiagnosisDomainSettings)
					{
						diagnosisDomainSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is MapDomainSettings)
					{
						mapDomainSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is DefaultFilterSettings)
					{
						defaultFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is ActionUserSettings)
					{
						actionUserSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is ActionFilterSettings)
					{
						actionFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is FarmFilterSettings)
					{
						farmFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is FertilizerFilterSettings)
					{
						fertilizerFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is PhytoFilterSettings)
					{
						phytoFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is SeedFilterSettings)
					{
						seedFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is OtherSupplyFilterSettings)
					{
						otherSupplyFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is ParcelsGenerationSettings)
					{
						parcelsGenerationSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is MapUserSettings)
					{
						mapUserSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is AttractionSettings)
					{
						attractionSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is PlotSettings)
					{
						plotSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is PlotUserSettings)
					{
						plotUserSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is PlotFilterSettings)
					{
						plotFilterSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is FertiFormSettings)
					{
						fertiFormSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is DocumentKindSettings)
					{
						documentKindSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is PrintingSettings)
					{
						printingSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is SyncSettings)
					{
						syncSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is GroupPrintingSettings)
					{
						groupPrintingSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is MapPrintingSettings)
					{
						mapPrintingSettingsCollection.Add(_addedSetting);
					}
					else if (_addedSetting is ExchangeExportSettings)
					{
						exchangeExportSettingsCollection.Add(_addedSetting);
					}
				}

				// Traitement pour ne pas recréer de paramétrages déjà existant avec le même identifiant
				CommonRuleService commonService = new CommonRuleService();
				// Only this first block lacks an IsSuccess test; the outer HasViolations guard
				// covers it. Every later block also needs IsSuccess, so a failure reported by any
				// earlier save skips it.
				if (botanicalSpeciesSettingsCollection != null && botanicalSpeciesSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// GetExistingIds receives this bucket's SettingsIds together with a table name
					// and a key column, and the ids it returns are treated as already stored. For
					// example, if the bucket holds A and B and only B comes back, B is appended to
					// updateSettings and removed from the bucket, A is inserted here, and B is
					// saved later by the updates pass.
					existingIds = commonService.GetExistingIds<System.Guid>(botanicalSpeciesSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.BotaSpecSettings_BotaSpec", "BotanicalSpeciesSettingsId", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						// The filter runs over all of addSettings, not just this bucket, so any
						// added item whose SettingsId appears in existingIds is appended, whatever
						// its type.
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						botanicalSpeciesSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					// Inserts whatever is left in the bucket, and its result is merged into the
					// shared one. If every item was diverted, the call still runs with an empty
					// bucket.
					new BotanicalSpeciesSettingsDalService().SaveAllClientLevelsSettings(botanicalSpeciesSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && unitSettingsCollection != null && unitSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test as above, against the Id column of the unit settings
					// table; matches move to the update list.
					existingIds = commonService.GetExistingIds<System.Guid>(unitSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.UnitSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						unitSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					UnitSettingsDalService unitSettingsDalService = new UnitSettingsDalService();
					// The unit DAL service is handed businessResult itself through Br, so each
					// Save writes its errors there directly and no Merge is needed. Items are
					// saved one at a time, cast back to UnitSettings.
					unitSettingsDalService.Br = businessResult;

					// Nothing inside this loop tests the result, so once a unit save fails, the
					// remaining unit items are still attempted. Only the next type's guard stops
					// on it.
					foreach (SettingsBase _unitSaved in unitSettingsCollection)
					{
						unitSettingsDalService.Save((UnitSettings)_unitSaved);
					}

				}
				if (businessResult.IsSuccess && actionDomainSettingsCollection != null && actionDomainSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test as above, against the action domain settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(actionDomainSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.ActionDomainSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						actionDomainSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					// On doit vérifier l'unicité des ActionDomainSettings car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult actionDomainSettingsBusinessResult = new BusinessResult();
					System.Collections.Generic.List<System.Guid> addedUnicitySettingsIds = new System.Collections.Generic.List<Guid>();

					// Unicity is checked only among the items still in the bucket after the
					// existing ids have been removed, and into a separate result that is never
					// merged, so duplicates do not fail the update.
					SettingsRuleService.CheckActionDomainSettingsUnicity(actionDomainSettingsCollection, null, actionDomainSettingsBusinessResult);
					// Every item flagged with the unicity error kind is identified by its
					// SettingsId, then sent to the update list instead of being inserted, exactly
					// as existing ids are.
					addedUnicitySettingsIds = commonRule.GetViolatedEntityIds(actionDomainSettingsBusinessResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity);

					if (addedUnicitySettingsIds != null && addedUnicitySettingsIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => addedUnicitySettingsIds.Contains(item.SettingsId)));
						actionDomainSettingsCollection.RemoveAll(item => addedUnicitySettingsIds.Contains(item.SettingsId));

					}

					// What remains is new and unique within this batch, and it is inserted here.
					new ActionDomainSettingsDalService().SaveAllClientLevelsSettings(actionDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && diagnosisDomainSettingsCollection != null && diagnosisDomainSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Diagnosis domain settings are matched on their own Id, read through a cast,
					// rather than on SettingsId, both in the query and when items are moved.
					existingIds = commonService.GetExistingIds<System.Guid>(diagnosisDomainSettingsCollection.Select(item => ((DiagnosisDomainSettings)item).Id).ToList(), "PV.DiagnosisDomainSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						// The type test has to come before the cast, because the filter walks all
						// of addSettings and the cast would throw on an added item of any other
						// type.
						updateSettings.AddRange(addSettings.Where(item => item is DiagnosisDomainSettings && existingIds.Contains(((DiagnosisDomainSettings)item).Id)));
						diagnosisDomainSettingsCollection.RemoveAll(item => existingIds.Contains(((DiagnosisDomainSettings)item).Id));
					}
					// Inserts the diagnosis domain items that were not found in the table.
					new DiagnosisDomainSettingsDalService().SaveAllClientLevelsSettings(diagnosisDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapDomainSettingsCollection != null && mapDomainSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the map domain settings table; then the
					// remaining items are inserted.
					existingIds = commonService.GetExistingIds<System.Guid>(mapDomainSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.MapDomainSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						mapDomainSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new MapDomainSettingsDalService().SaveAllClientLevelsSettings(mapDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && defaultFilterSettingsCollection != null && defaultFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the default filter settings table. The two
					// checks that follow apply only to what is left after it.
					existingIds = commonService.GetExistingIds<System.Guid>(defaultFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.DefaultFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						defaultFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					// On doit faire des contrôles sur les DefaultFilters car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult otherResult;

					// The linked-data check writes a new result through its out parameter. Items
					// flagged because their description data was deleted are dropped completely:
					// they are neither inserted nor moved to the update list.
					settingsRuleService.CheckDefaultFilterSettingsLinkedData(defaultFilterSettingsCollection, out otherResult);
					if (otherResult.HasViolations())
					{
						foreach (var settingId in commonRule.GetViolatedEntityIds(otherResult, "SettingsId", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
						{
							// Each flagged id removes every bucket item that carries that
							// SettingsId.
							defaultFilterSettingsCollection.RemoveAll(item => item.SettingsId == settingId);
						}
					}

					// On doit vérifier l'Unicité des filtres par défaut car c'est géré côté client, il y a un risque de passages doublons
					SettingsRuleService.CheckDefaultFilterSettingsUnicity(defaultFilterSettingsCollection, out otherResult);
					// otherResult now holds the unicity check's own result, which replaced the
					// linked-data one. Duplicate default filters are not turned into updates as
					// they are for other types. They are removed from the bucket, and their ids
					// are returned so the caller can delete them.
					if (otherResult.HasViolations())
					{
						List<Guid> entityIdsToDelete = new List<Guid>();
						// For example, if items X and Y are flagged, both are removed from the
						// bucket and the list ends up as X, Y. When nothing is flagged,
						// EntityIdsToDelete is never assigned.
						foreach (var settingId in commonRule.GetViolatedEntityIds(otherResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity))
						{
							defaultFilterSettingsCollection.RemoveAll(item => item.SettingsId == settingId);
							// On supprime cet objet car il est interdit de sauvegarder des filtres par défaut avec un type de filtre en double
							entityIdsToDelete.Add(settingId);
							// The property is given the same list object on every pass, so once
							// the loop ends it holds every flagged id.
							updateDataResult.EntityIdsToDelete = entityIdsToDelete;
						}
					}

					// Inserts the default filters that survived the existence, linked-data and
					// unicity checks.
					new DefaultFilterSettingsDalService().SaveAllClientLevelsSettings(defaultFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && actionUserSettingsCollection != null && actionUserSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the action user settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(actionUserSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.ActionUserSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						actionUserSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					// On doit faire des contrôles sur les ActionsUserSettings car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult settingsActionUserBusinessResult = new BusinessResult();
					System.Collections.Generic.List<System.Guid> addedUnicitySettingsIds = new System.Collections.Generic.List<System.Guid>();

					// Static unicity check into a separate result, run on the bucket after
					// existing ids have been removed. Flagged items move to the update list rather
					// than being inserted.
					SettingsRuleService.CheckActionUserSettingsUnicity(actionUserSettingsCollection, null, settingsActionUserBusinessResult);
					addedUnicitySettingsIds = commonRule.GetViolatedEntityIds(settingsActionUserBusinessResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity);

					if (addedUnicitySettingsIds != null && addedUnicitySettingsIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => addedUnicitySettingsIds.Contains(item.SettingsId)));
						actionUserSettingsCollection.RemoveAll(item => addedUnicitySettingsIds.Contains(item.SettingsId));

					}
					// Inserts the unique, not-yet-stored action user settings.
					new ActionUserSettingsDalService().SaveAllClientLevelsSettings(actionUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && actionFilterSettingsCollection != null && actionFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the action filter settings table; the survivors
					// are inserted.
					existingIds = commonService.GetExistingIds<System.Guid>(actionFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.ActionFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						actionFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new ActionFilterSettingsDalService().SaveAllClientLevelsSettings(actionFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && farmFilterSettingsCollection != null && farmFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the farm filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(farmFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.FarmFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						farmFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new FarmFilterSettingsDalService().SaveAllClientLevelsSettings(farmFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && fertilizerFilterSettingsCollection != null && fertilizerFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the fertilizer filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(fertilizerFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.FertilizerFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						fertilizerFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new FertilizerFilterSettingsDalService().SaveAllClientLevelsSettings(fertilizerFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && phytoFilterSettingsCollection != null && phytoFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the phyto filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(phytoFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.PhytoFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						phytoFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new PhytoFilterSettingsDalService().SaveAllClientLevelsSettings(phytoFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && seedFilterSettingsCollection != null && seedFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the seed filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(seedFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.SeedFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						seedFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new SeedFilterSettingsDalService().SaveAllClientLevelsSettings(seedFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && otherSupplyFilterSettingsCollection != null && otherSupplyFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the other-supply filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(otherSupplyFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.OtherSupplyFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						otherSupplyFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new OtherSupplyFilterSettingsDalService().SaveAllClientLevelsSettings(otherSupplyFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && parcelsGenerationSettingsCollection != null && parcelsGenerationSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the parcels generation settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(parcelsGenerationSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.ParcelsGenerationSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						parcelsGenerationSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					new ParcelsGenerationSettingsDalService().SaveAllClientLevelsSettings(parcelsGenerationSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapUserSettingsCollection != null && mapUserSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the map user settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(mapUserSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.MapUserSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						mapUserSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new MapUserSettingsDalService().SaveAllClientLevelsSettings(mapUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && attractionSettingsCollection != null && attractionSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the attraction settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(attractionSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.AttractionSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						attractionSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new AttractionSettingsDalService().SaveAllClientLevelsSettings(attractionSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && plotSettingsCollection != null && plotSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the plot settings table. Plot settings are
					// tested late in the else-if chain above, after attraction settings.
					existingIds = commonService.GetExistingIds<System.Guid>(plotSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.PlotSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						plotSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new PlotSettingsDalService().SaveAllClientLevelsSettings(plotSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				// This block tests for null or empty through EnumerableHelper and assigns
				// existingIds straight from the query, but the steps are the same as in the other
				// blocks.
				if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(plotUserSettingsCollection))
				{
					existingIds = commonService.GetExistingIds<System.Guid>(plotUserSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.PlotUserSettings", "Id", null, businessResult);
					if (EnumerableHelper.IsNotNullOrEmpty(existingIds))
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						plotUserSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					//Check added PlotUserSettings
					BusinessResult otherPlotUserSettingsBusinessResult = SettingsRuleService.CheckPlotUserSettingsUnicity(plotUserSettingsCollection, null);
					//Get ViolatedEntityIds
					System.Collections.Generic.List<System.Guid> addedUnicitySettingsIds = commonRule.GetViolatedEntityIds(otherPlotUserSettingsBusinessResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity);
					// CheckPlotUserSettingsUnicity returns its result rather than filling one it
					// is given. The flagged SettingsIds move to the update list, the same way
					// existing ids do.
					if (EnumerableHelper.IsNotNullOrEmpty(addedUnicitySettingsIds))
					{
						updateSettings.AddRange(addSettings.Where(item => addedUnicitySettingsIds.Contains(item.SettingsId)));
						plotUserSettingsCollection.RemoveAll(item => addedUnicitySettingsIds.Contains(item.SettingsId));
					}
					// Inserts the plot user settings that are neither stored already nor
					// duplicates.
					new PlotUserSettingsDalService().SaveAllClientLevelsSettings(plotUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && plotFilterSettingsCollection != null && plotFilterSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the plot filter settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(plotFilterSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.PlotFilterSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						plotFilterSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new PlotFilterSettingsDalService().SaveAllClientLevelsSettings(plotFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && fertiFormSettingsCollection != null && fertiFormSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the ferti-form settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(fertiFormSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.FertiFormSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						fertiFormSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new FertiFormSettingsDalService().SaveAllClientLevelsSettings(fertiFormSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && documentKindSettingsCollection != null && documentKindSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the document kind settings table; a unicity
					// check follows.
					existingIds = commonService.GetExistingIds<System.Guid>(documentKindSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.DocumentKindSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						documentKindSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					// On doit vérifier l'unicité des DocumentKindSettings car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult otherDocumentKindSettingsBusinessResult = new BusinessResult();
					System.Collections.Generic.List<System.Guid> addedUnicitySettingsIds = new System.Collections.Generic.List<System.Guid>();

					// This unicity check is an instance call and fills the result passed to it.
					// Flagged items are diverted to the update list and not inserted.
					settingsRuleService.CheckDocumentKindSettingsUnicity(documentKindSettingsCollection, null, otherDocumentKindSettingsBusinessResult);
					addedUnicitySettingsIds = commonRule.GetViolatedEntityIds(otherDocumentKindSettingsBusinessResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity);

					if (addedUnicitySettingsIds != null && addedUnicitySettingsIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => addedUnicitySettingsIds.Contains(item.SettingsId)));
						documentKindSettingsCollection.RemoveAll(item => addedUnicitySettingsIds.Contains(item.SettingsId));

					}
					new DocumentKindSettingsDalService().SaveAllClientLevelsSettings(documentKindSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && printingSettingsCollection != null && printingSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the printing settings table; a unicity check
					// follows.
					existingIds = commonService.GetExistingIds<System.Guid>(printingSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.PrintingSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						printingSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}

					// On doit vérifier l'unicité des printingSettings car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult otherPrintingSettingsBusinessResult = new BusinessResult();
					System.Collections.Generic.List<System.Guid> addedUnicitySettingsIds = new System.Collections.Generic.List<System.Guid>();

					// Printing settings unicity, also through the instance, into a separate result
					// that never joins the shared one.
					settingsRuleService.CheckPrintingSettingsUnicity(printingSettingsCollection, null, otherPrintingSettingsBusinessResult);
					addedUnicitySettingsIds = commonRule.GetViolatedEntityIds(otherPrintingSettingsBusinessResult, "SettingsId", BusinessErrorKindsPV.FieldRef.Unicity);

					if (addedUnicitySettingsIds != null && addedUnicitySettingsIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => addedUnicitySettingsIds.Contains(item.SettingsId)));
						printingSettingsCollection.RemoveAll(item => addedUnicitySettingsIds.Contains(item.SettingsId));

					}
					// Inserts the printing settings left after both filters.
					new PrintingSettingsDalService().SaveAllClientLevelsSettings(printingSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && syncSettingsCollection != null && syncSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the sync settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(syncSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.SyncSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						syncSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new SyncSettingsDalService().SaveAllClientLevelsSettings(syncSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && groupPrintingSettingsCollection != null && groupPrintingSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the group printing settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(groupPrintingSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.GroupPrintingSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						groupPrintingSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					new GroupPrintingSettingsDalService().SaveAllClientLevelsSettings(groupPrintingSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && exchangeExportSettingsCollection != null && exchangeExportSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the exchange export settings table. The rows
					// are saved by ExchangeSettingsDalService.
					existingIds = commonService.GetExistingIds<System.Guid>(exchangeExportSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.ExchangeExportSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						exchangeExportSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					// The exchange export bucket goes to ExchangeSettingsDalService, the same
					// service used for this type in the updates pass and in LoadSettings.
					new ExchangeSettingsDalService().SaveAllClientLevelsSettings(exchangeExportSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapPrintingSettingsCollection != null && mapPrintingSettingsCollection.Count > 0)
				{
					existingIds = new System.Collections.Generic.List<System.Guid>();
					// Same existence test, against the map printing settings table.
					existingIds = commonService.GetExistingIds<System.Guid>(mapPrintingSettingsCollection.Select(item => item.SettingsId).ToList(), "PV.MapPrintingSettings", "Id", null, businessResult);
					if (existingIds != null && existingIds.Any())
					{
						updateSettings.AddRange(addSettings.Where(item => existingIds.Contains(item.SettingsId)));
						mapPrintingSettingsCollection.RemoveAll(item => existingIds.Contains(item.SettingsId));
					}
					// Map printing settings are saved through a static Save that writes into
					// businessResult directly, so no Merge follows. The bucket is cast to
					// MapPrintingSettings first.
					MapPrintingSettingsDalService.Save(mapPrintingSettingsCollection.Cast<MapPrintingSettings>(), null, businessResult);
				}
			}
			// On traite les mises à jour
			if (businessResult.IsSuccess && !businessResult.HasViolations() && updateSettings.Any())
			{
				// On lance une synchronisation en mode classique pour les objets 
				// qui ont deja un id cote serveur
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.ClientToServer;

				// The buckets are rebuilt from the update list, which by now includes every item
				// the additions pass diverted. The SyncAction switch just before this makes these
				// saves run under ClientToServer.
				SettingsBaseCollection botanicalSpeciesSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection unitSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection diagnosisDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapDomainSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection groupPrintingSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection exchangeExportSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection defaultFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection actionFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection farmFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection fertilizerFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection phytoFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection seedFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection otherSupplyFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection parcelsGenerationSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection attractionSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotUserSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection plotFilterSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection fertiFormSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection documentKindSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection printingSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection syncSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection otherGroupPrintingSettingsCollection = new SettingsBaseCollection();
				SettingsBaseCollection mapPrintingSettingsCollection = new SettingsBaseCollection();

				// Composition des listes
				foreach (SettingsBase _updateSetting in updateSettings)
				{
					// Each test here is a separate if, not an else-if chain, so an item whose type
					// matches more than one test goes into every matching bucket. Items of a type
					// not listed are skipped.
					if (_updateSetting is BotanicalSpeciesSettings)
					{
						botanicalSpeciesSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is UnitSettings)
					{
						unitSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is ActionDomainSettings)
					{
						actionDomainSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is DiagnosisDomainSettings)
					{
						diagnosisDomainSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is MapDomainSettings)
					{
						mapDomainSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is GroupPrintingSettings)
					{
						groupPrintingSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is ExchangeExportSettings)
					{
						exchangeExportSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is PlotSettings)
					{
						plotSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is DefaultFilterSettings)
					{
						defaultFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is ActionUserSettings)
					{
						actionUserSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is ActionFilterSettings)
					{
						actionFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is FarmFilterSettings)
					{
						farmFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is FertilizerFilterSettings)
					{
						fertilizerFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is PhytoFilterSettings)
					{
						phytoFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is SeedFilterSettings)
					{
						seedFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is OtherSupplyFilterSettings)
					{
						otherSupplyFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is ParcelsGenerationSettings)
					{
						parcelsGenerationSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is MapUserSettings)
					{
						mapUserSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is AttractionSettings)
					{
						attractionSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is PlotUserSettings)
					{
						plotUserSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is PlotFilterSettings)
					{
						plotFilterSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is FertiFormSettings)
					{
						fertiFormSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is DocumentKindSettings)
					{
						documentKindSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is PrintingSettings)
					{
						printingSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is SyncSettings)
					{
						syncSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is GroupPrintingSettings)
					{
						otherGroupPrintingSettingsCollection.Add(_updateSetting);
					}
					if (_updateSetting is MapPrintingSettings)
					{
						mapPrintingSettingsCollection.Add(_updateSetting);
					}
				}

				// Traitement des mises à jour 
				if (businessResult.IsSuccess && botanicalSpeciesSettingsCollection != null && botanicalSpeciesSettingsCollection.Count > 0)
				{
					// Updates get no existence or unicity checks. Each bucket goes straight to its
					// DAL service, and the shared IsSuccess guard still stops at the first
					// failure.
					new BotanicalSpeciesSettingsDalService().SaveAllClientLevelsSettings(botanicalSpeciesSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && unitSettingsCollection != null && unitSettingsCollection.Count > 0)
				{
					// As in the additions pass, the unit service writes into businessResult
					// through Br and saves items one by one.
					UnitSettingsDalService unitSettingsDalService = new UnitSettingsDalService();
					unitSettingsDalService.Br = businessResult;

					foreach (SettingsBase _unitSaved in unitSettingsCollection)
					{
						unitSettingsDalService.Save((UnitSettings)_unitSaved);
					}
				}
				if (businessResult.IsSuccess && actionDomainSettingsCollection != null && actionDomainSettingsCollection.Count > 0)
				{
					// Action domain updates are saved without the unicity check that additions
					// receive.
					new ActionDomainSettingsDalService().SaveAllClientLevelsSettings(actionDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && diagnosisDomainSettingsCollection != null && diagnosisDomainSettingsCollection.Count > 0)
				{
					// Diagnosis domain updates are saved as they are. Items diverted earlier
					// arrive here because they matched on Id.
					new DiagnosisDomainSettingsDalService().SaveAllClientLevelsSettings(diagnosisDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapDomainSettingsCollection != null && mapDomainSettingsCollection.Count > 0)
				{
					new MapDomainSettingsDalService().SaveAllClientLevelsSettings(mapDomainSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && groupPrintingSettingsCollection != null && groupPrintingSettingsCollection.Count > 0)
				{
					// Saves the group printing bucket that was filled earlier in the type tests.
					new GroupPrintingSettingsDalService().SaveAllClientLevelsSettings(groupPrintingSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && exchangeExportSettingsCollection != null && exchangeExportSettingsCollection.Count > 0)
				{
					new ExchangeSettingsDalService().SaveAllClientLevelsSettings(exchangeExportSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && defaultFilterSettingsCollection != null && defaultFilterSettingsCollection.Count > 0)
				{
					// On doit faire des contrôles sur le DefaultFilters car c'est géré côté client, il y a un risque de passages doublons
					BusinessResult otherResult = new BusinessResult();

					// Only the linked-data check is repeated for updates. Items flagged because
					// their description data was deleted are dropped before the save, and no
					// unicity check runs here.
					settingsRuleService.CheckDefaultFilterSettingsLinkedData(defaultFilterSettingsCollection, out otherResult);
					if (otherResult.HasViolations())
					{
						foreach (var settingId in commonRule.GetViolatedEntityIds(otherResult, "SettingsId", BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
						{
							// Every item carrying a flagged SettingsId is removed from the update
							// bucket.
							defaultFilterSettingsCollection.RemoveAll(item => item.SettingsId == settingId);
						}
					}

					// Saves the default filter updates that passed the linked-data check.
					new DefaultFilterSettingsDalService().SaveAllClientLevelsSettings(defaultFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && actionUserSettingsCollection != null && actionUserSettingsCollection.Count > 0)
				{
					// Action user updates are saved without the unicity check that additions
					// receive.
					new ActionUserSettingsDalService().SaveAllClientLevelsSettings(actionUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && actionFilterSettingsCollection != null && actionFilterSettingsCollection.Count > 0)
				{
					new ActionFilterSettingsDalService().SaveAllClientLevelsSettings(actionFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && farmFilterSettingsCollection != null && farmFilterSettingsCollection.Count > 0)
				{
					new FarmFilterSettingsDalService().SaveAllClientLevelsSettings(farmFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && fertilizerFilterSettingsCollection != null && fertilizerFilterSettingsCollection.Count > 0)
				{
					new FertilizerFilterSettingsDalService().SaveAllClientLevelsSettings(fertilizerFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				// The saves here run in a different order from the inserts, for example plot user
				// settings before phyto filters. The types do not depend on one another except
				// through the shared IsSuccess guard.
				if (businessResult.IsSuccess && EnumerableHelper.IsNotNullOrEmpty(plotUserSettingsCollection))
				{
					new PlotUserSettingsDalService().SaveAllClientLevelsSettings(plotUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && phytoFilterSettingsCollection != null && phytoFilterSettingsCollection.Count > 0)
				{
					// Phyto filter updates go straight to their DAL service.
					new PhytoFilterSettingsDalService().SaveAllClientLevelsSettings(phytoFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && seedFilterSettingsCollection != null && seedFilterSettingsCollection.Count > 0)
				{
					new SeedFilterSettingsDalService().SaveAllClientLevelsSettings(seedFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && otherSupplyFilterSettingsCollection != null && otherSupplyFilterSettingsCollection.Count > 0)
				{
					new OtherSupplyFilterSettingsDalService().SaveAllClientLevelsSettings(otherSupplyFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && parcelsGenerationSettingsCollection != null && parcelsGenerationSettingsCollection.Count > 0)
				{
					// Parcels generation updates go straight to their DAL service.
					new ParcelsGenerationSettingsDalService().SaveAllClientLevelsSettings(parcelsGenerationSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapUserSettingsCollection != null && mapUserSettingsCollection.Count > 0)
				{
					new MapUserSettingsDalService().SaveAllClientLevelsSettings(mapUserSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && attractionSettingsCollection != null && attractionSettingsCollection.Count > 0)
				{
					new AttractionSettingsDalService().SaveAllClientLevelsSettings(attractionSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && plotSettingsCollection != null && plotSettingsCollection.Count > 0)
				{
					// Plot settings updates run here, after the attraction and map user saves.
					new PlotSettingsDalService().SaveAllClientLevelsSettings(plotSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && plotFilterSettingsCollection != null && plotFilterSettingsCollection.Count > 0)
				{
					new PlotFilterSettingsDalService().SaveAllClientLevelsSettings(plotFilterSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && fertiFormSettingsCollection != null && fertiFormSettingsCollection.Count > 0)
				{
					new FertiFormSettingsDalService().SaveAllClientLevelsSettings(fertiFormSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && documentKindSettingsCollection != null && documentKindSettingsCollection.Count > 0)
				{
					// Document kind updates are saved without the unicity check that additions
					// receive.
					new DocumentKindSettingsDalService().SaveAllClientLevelsSettings(documentKindSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && printingSettingsCollection != null && printingSettingsCollection.Count > 0)
				{
					// Printing settings updates are saved without the unicity check that additions
					// receive.
					new PrintingSettingsDalService().SaveAllClientLevelsSettings(printingSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && syncSettingsCollection != null && syncSettingsCollection.Count > 0)
				{
					new SyncSettingsDalService().SaveAllClientLevelsSettings(syncSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && otherGroupPrintingSettingsCollection != null && otherGroupPrintingSettingsCollection.Count > 0)
				{
					// Saves the bucket that the last group printing type test filled.
					new GroupPrintingSettingsDalService().SaveAllClientLevelsSettings(otherGroupPrintingSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && exchangeExportSettingsCollection != null && exchangeExportSettingsCollection.Count > 0)
				{
					new ExchangeSettingsDalService().SaveAllClientLevelsSettings(exchangeExportSettingsCollection, null, out otherBusinessResult);
					businessResult.Merge(otherBusinessResult);
				}
				if (businessResult.IsSuccess && mapPrintingSettingsCollection != null && mapPrintingSettingsCollection.Count > 0)
				{
					// Same static Save as for map printing additions. Errors go directly into
					// businessResult.
					MapPrintingSettingsDalService.Save(mapPrintingSettingsCollection.Cast<MapPrintingSettings>(), null, businessResult);
				}
			}

			// On nettoie le contexte de synchro
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

			// The returned object carries only EntityIdsToDelete from duplicate default filters.
			// Whether the saves succeeded reaches the caller through the businessResult out
			// parameter.
			return updateDataResult;

		}

		#region Private Methods
		/// <summary>
		/// Méthode LoadSettings
		/// </summary>
		/// <param name="syncContextDataKind">syncContextDataKind</param>
		/// <param name="filterBase">filterBase</param>
		/// <param name="thirdId">thirdId</param>
		/// <param name="businessResult">businessResult</param>
		/// <returns>SettingsBaseCollection</returns>
		private static SettingsBaseCollection LoadSettings(DataKinds syncContextDataKind, FilterBase filterBase, System.Guid? thirdId, out BusinessResult businessResult)
		{
			// Begins empty. For the Package data kind nothing is loaded, so both the collection
			// and the new result come back as they were created.
			SettingsBaseCollection settings = new SettingsBaseCollection();
			businessResult = new BusinessResult();

			// Every other data kind loads all settings types, one after another, into a single
			// mixed collection.
			if (syncContextDataKind != DataKinds.Package)
			{
				// Each loader's out value replaces businessResult, so the result returned is the
				// one from the last loader, the sync settings. Problems reported by earlier
				// loaders are not kept.
				settings.AddRange(new BotanicalSpeciesSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				// Unit settings come through GetAddedOrUpdatedSync with Guid.Empty and a
				// BusinessResult of their own, instead of through the filter and third. Their
				// errors never reach the returned result.
				settings.AddRange(new UnitSettingsDalService { Br = new BusinessResult() }.GetAddedOrUpdatedSync(Guid.Empty));
				// The remaining loaders share the filter and third, so each one applies the
				// client-level filter and the caller's sync parameters.
				settings.AddRange(new ActionDomainSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new DiagnosisDomainSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new MapDomainSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new GroupPrintingSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				// Exchange export settings are loaded through ExchangeSettingsDalService, the same
				// service that saves them in UpdateData.
				settings.AddRange(new ExchangeSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new PlotSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new DefaultFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new ActionUserSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new MapUserSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new AttractionSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new ActionFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new FarmFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new FertilizerFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new PhytoFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new SeedFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new OtherSupplyFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new ParcelsGenerationSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new PlotUserSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new PlotFilterSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new FertiFormSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new DocumentKindSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				settings.AddRange(new PrintingSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
				// Map printing settings come from a static GetAddedOrUpdatedSync that needs a
				// non-nullable id, so a missing third is passed as Guid.Empty. The result object
				// handed to it is discarded.
				settings.AddRange(MapPrintingSettingsDalService.GetAddedOrUpdatedSync(thirdId ?? Guid.Empty, null, new BusinessResult()));
				// Loaded last, so its out result is the one that LoadSettings returns.
				settings.AddRange(new SyncSettingsDalService().LoadAllClientLevelsSettings(filterBase, thirdId, null, out businessResult));
			}

			// The mixed collection goes back to LoadData, which exposes it as either the added or
			// the updated entities, depending on which SyncAction was in force.
			return settings;
		}

		#endregion

		#endregion Public Methods

		#region Public Methods

		/// <summary>
		/// Méthode UpdateBasket
		/// </summary>
		/// <param name="settingsId">Identifiant du paramétrage du dashboard</param>
		/// <param name="newBasket">les indicateurs finaux choisis</param>
		/// <param name="oldBasket">les indicateurs ajoutés en trop</param>
		/// <returns>BusinessResult</returns>
		public BusinessResult UpdateBasket (System.Guid settingsId, IEnumerable<System.Guid> newBasket, IEnumerable<System.Guid> oldBasket)
		{
			// Hands all three arguments to the static DAL method, with null as the last argument,
			// and returns its result unchanged. This method does not touch the sync context or the
			// caller kind.
			return SyncSettingsDalService.UpdateBasket (settingsId, newBasket, oldBasket, null);
		}
		#endregion Public Methods
	}
}
