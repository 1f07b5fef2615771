/*
 * Imports batches of data into the PV store: active-substance ceilings, phyto compositions, SNA
 * and ZDH map objects, invoices and supply invoices. Each import method checks the rules for its
 * items, writes them through the DAL services, and collects rule and write violations in a
 * BusinessResult. It also reports how many items were really written through out counters. Ceiling
 * and phyto imports replace existing rows and then call SimulateUpdate on the parent rows so that
 * replication picks them up. The invoice paths handle each entry on its own, so one bad entry does
 * not stop the others. A few farm queries pass straight through to IEDalService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Map.SNA;
using Lanlavik.PV.Core.Map.ZDH;

namespace Lanlavik.PV.Core.Import
{
	public partial class ImportService : ServiceBase, IImportService
	{
		/// <summary>
		/// Replaces the ceilings of each substance in its own data session. Ceilings that fail
		/// CheckRequiredFields are left out of the write, and their violations are added at the
		/// end. previousActiveSubstanceDeleted is a cursor: existing ceilings are deleted only when
		/// the substance id differs from the last one deleted. For example, [A, A, B] with previous
		/// = A deletes only B's old rows, and lastActiveSubstanceDeleted comes out as B. Passing it
		/// back into the next call keeps a substance that spans batches from losing ceilings added
		/// earlier.
		/// </summary>
		public BusinessResult ImportActiveSubstanceCeilings( List<ActiveSubstance> addedCeilings, Guid previousActiveSubstanceDeleted, out int reallyImported, out Guid lastActiveSubstanceDeleted )
		{
			var businessResult = new BusinessResult();
			
			Dictionary<ActiveSubstanceCeiling, BusinessResult> rulesBrDictionary = new Dictionary<ActiveSubstanceCeiling, BusinessResult>();
			
			reallyImported = 0;
			// Stays Guid.Empty unless this call really deletes ceilings for some substance.
			lastActiveSubstanceDeleted = Guid.Empty;

			foreach ( var substanceToAdd in addedCeilings )
			{				
				foreach ( var newCeiling in substanceToAdd.Ceilings as List<ActiveSubstanceCeiling> )
				{
					// Contrôles

					var brError = ActiveSubstanceCeilingRule.CheckRequiredFields( newCeiling, substanceToAdd );

					if ( brError.HasViolations() )
						rulesBrDictionary.Add(newCeiling, brError);
				}

				// Rule violations are only put in the dictionary and never merged here. So this
				// test only reflects DAL failures from earlier substances, and after the first
				// such failure the remaining substances are skipped.
				if ( businessResult.IsSuccess )
				{
					var br = new BusinessResult();

					using ( var _connect = new DataAccessSession<SqlDataExceptionHandler<object>>( br ) )
					{						
						// Built before the delete so that only ceilings which passed the rules are
						// written for this substance.
						var ceilings = new ActiveSubstanceCeilingCollection( substanceToAdd.Ceilings.Where( c => !rulesBrDictionary.ContainsKey( c ) ).ToList() );

						if ( previousActiveSubstanceDeleted != substanceToAdd.Id )
						{
							// Suppression des plafonds déjà existants
							var brDeleteCeilings = ActiveSubstanceDalService.DeleteActiveSubstanceCeilings( new ActiveSubstanceCeilingFilter { ActiveSubstanceIds = new List<Guid>() { substanceToAdd.Id } }, _connect.Connection );
							br.Merge( brDeleteCeilings );

							if ( brDeleteCeilings.IsSuccess )
							{
								// Updating the local copy prevents a second delete when the same
								// substance appears again later in this list.
								previousActiveSubstanceDeleted = substanceToAdd.Id;
								lastActiveSubstanceDeleted = substanceToAdd.Id;

								// Simule une mise a jour pour recalculer la date de mise à jour de la matière active
								// afin d'assurer que la matière active se met à jour en replica
								br.Merge( CommonDalService.SimulateUpdate( "PV.ActiveSubstance", "Id", new List<Guid> { substanceToAdd.Id }, _connect.Connection ) );
							}
						}
												

						if ( br.IsSuccess )
						{							
							// 	Création des nouveaux plafonds
							br.Merge( ActiveSubstanceDalService.AddActiveSubstanceCeilings( substanceToAdd.Id, ceilings, new ActiveSubstanceCeilingFilter(), _connect.Connection ) );

							if ( br.IsSuccess )
							{
								// Simule une mise a jour pour recalculer la date de mise à jour de la matière active
								// afin d'assurer que la matière active se met à jour en replica
								br.Merge( CommonDalService.SimulateUpdate( "PV.ActiveSubstance", "Id", new List<Guid> { substanceToAdd.Id }, _connect.Connection ) );
							}
						}

						// Complete is reached only when every delete, add and simulated update
						// succeeded. Otherwise the session is disposed without it, and only fully
						// written substances are counted.
						if ( br.IsSuccess )
						{
							_connect.Complete();
							++reallyImported;
						}

						businessResult.Merge( br );
					}
				}
			}			

			// Rule violations are reported only if no DAL step failed. When a write failed, the
			// result carries the DAL errors alone.
			if ( businessResult.IsSuccess )
			{
				foreach ( var error in rulesBrDictionary )
				{
					businessResult.Merge( error.Value );
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Runs deletion and then addition in one data session, so both are completed or neither
		/// is. The returned Value is the last id in phytoIdsDeleted, used as a "last updated"
		/// marker. It is reset to Guid.Empty whenever the method fails.
		/// </summary>
		public BusinessResult<Guid> ImportPhytoCompositions( PhytoCompositionCollection phytoCompositionsAdded, List<Guid> phytoIdsDeleted, out int reallyImported )
		{
			BusinessResult<Guid> businessResult = new BusinessResult<Guid>();
			reallyImported = 0;

			BusinessResult domainBusinessResult;
			// The current domain is needed by AddPhytoCompositions. If it cannot be read, nothing
			// is deleted or added.
			var currentLanlavikDomain = PVContextService.GetLanlavikDomain( out domainBusinessResult );
			businessResult.Merge( domainBusinessResult );
			if ( businessResult.IsSuccess )
			{
				using ( var _connect = new DataAccessSession<SqlDataExceptionHandler<object>>( businessResult ) )
				{
					// 1) suppression
					if ( phytoIdsDeleted != null && !phytoIdsDeleted.IsEmpty() )
					{
						// Suppression des compositions de produits phyto de la table de réplication pour qu'elle soit repeuplées ainsi 
						// àa la synchro (le filtre enlève les emplois en dehors des produits passés en paramètres)
						businessResult.Merge( PhytoDalService.DeletePhytoCompositions( null, new PhytoCompositionFilter() { PhytoIds = phytoIdsDeleted }, _connect.Connection ) );

						// On met à jour la variable "last updated" du produit correspondant
						businessResult.Value = phytoIdsDeleted[phytoIdsDeleted.Count - 1];

						if ( businessResult.IsSuccess )
						{
							// Simule une mise a jour pour recalculer la date de mise à jour du/des produit(s) phyto
							// afin d'assurer que sla compositon se met à jour en replica
							businessResult.Merge( CommonDalService.SimulateUpdate( "PV.Phyto", "PhytoId", phytoIdsDeleted, _connect.Connection ) );
						}
					}

					// 2) ajout
					if (businessResult.IsSuccess && phytoCompositionsAdded != null && !phytoCompositionsAdded.IsEmpty())
					{
						// Regroupement de toutes les compositions par produit phyto 
						var PhytoCompositionsGroups = phytoCompositionsAdded.GroupBy(pc => pc.PhytoId);

						// One AddPhytoCompositions call is made per phyto product. For example,
						// two compositions for P1 and three for P2 make two calls, and on success
						// reallyImported grows by 5.
						foreach(var phytoCompositionGroup in PhytoCompositionsGroups )
						{
							// Enregistrement des compositions de produits phyto
							businessResult.Merge( PhytoDalService.AddPhytoCompositions( 
								phytoCompositionGroup.Key, 
								new PhytoCompositionCollection(phytoCompositionGroup.ToList() ), 
								new PhytoCompositionFilter() { UnitConversionMode = UnitConversionMode.ImportPhytoComposition }, 
								currentLanlavikDomain, 
								_connect.Connection ) );

							// Stop si erreur sur un des produits phyto
							if(!businessResult.IsSuccess)
							{
								break;
							}
						}

						// si aucunqe erreur
						if (businessResult.IsSuccess)
						{
							//   on simule une mise à jour pour recalculer la date de mise à jour  du/des produit(s) phyto afin d'assure que sla compositon se met à jour en replica
							businessResult.Merge( CommonDalService.SimulateUpdate( "PV.Phyto", "PhytoId", PhytoCompositionsGroups.Select(item => item.Key), _connect.Connection ) );

							// Incrémente le résultat de l'import avec le nombre de compositions importées
							if ( businessResult.IsSuccess ) 
							{ 
								// Counts compositions, not products, and only after every group
								// and the simulated update succeeded.
								reallyImported += phytoCompositionsAdded.Count;
							}
						}
					}

					if ( businessResult.IsSuccess )
					{
						_connect.Complete();
					}
					else
					{
						businessResult.Value = Guid.Empty;
					}
				}
			}

			return businessResult;
		}

		public BusinessResult<List<FarmInfoExport>> GetFarmWithPacageOrSiretInfos( List<Guid> ids, bool needSiretInfos )
		{
			return IEDalService.GetFarmWithPacageOrSiretInfos( ids, needSiretInfos );
		}

		public BusinessResult<List<FarmInfoExport>> GetFarmWithPacageWithSPECacl( DefaultFilterSettings filter )
		{
			return IEDalService.GetFarmWithPacageWithSPECacl( filter );
		}

		public BusinessResult<bool> GetFarmWithCalculatedSPEZNTExistance( DefaultFilterSettings filter )
		{
			return IEDalService.GetFarmWithCalculatedSPEZNTExistance( filter );
		}
		
		/// <summary>
		/// Adds each SNA that passes CheckUnicity as a one-item list through a shared
		/// SnaDalService. Its DAL violations build up in snaDalService.Br and are merged once after
		/// the loop. An SNA that fails the unicity check is skipped, and its violations are merged
		/// into the result.
		/// </summary>
		public BusinessResult ImportSNAs( List<Sna> sendAdded, List<PVMapObject> sendAddedMapObjects,out int reallyImported )
		{
			var br = new BusinessResult();
			var snaDalService = new SnaDalService() { Br = new BusinessResult() };
			List<SnaMapObject> snaMapObjects;
			PVMapObject snaMapObject = null;
			var tmp = new BusinessResult();
			Guid snaLayer = Guid.Empty;
			reallyImported = 0;

			if ( sendAdded != null && sendAdded.Count > 0 )
			{
				foreach (var snaToAdd in sendAdded)
				{
					snaMapObjects = new List<SnaMapObject>();
					var ruleredBrSna = SnaRuleService.CheckUnicity( snaToAdd );

					var snaMapObj = new SnaMapObject();

					if ( !ruleredBrSna.HasViolations() )
					{
						if ( snaLayer == Guid.Empty )
						{
							// The SNA sheet id is loaded lazily, once per call, and then reused
							// for every map object. A failure here is merged but does not stop the
							// loop.
							snaLayer = SheetDalService.LoadSheetId( Concept.SheetSNA, tmp );
							br.Merge( tmp );
						}

						if ( sendAddedMapObjects != null )
						{
							// The map object is matched by MapObjectId and stamped with the SNA
							// layer and business kind before it is attached.
							snaMapObject = sendAddedMapObjects.FirstOrDefault( mo => mo.Id == snaToAdd.MapObjectId );
							
							snaMapObject.SheetId = snaLayer;
							snaMapObject.ObjectBusinessKindId = snaToAdd.ObjectBusinessKindId;

							snaMapObj.MapObject = snaMapObject;
						}
						
						snaMapObj.Sna = snaToAdd;

						snaMapObjects.Add( snaMapObj );

						snaDalService.Add( snaMapObjects );
						// Counts each SNA handed to Add. The outcome of the write is known only
						// through snaDalService.Br after the loop.
						++reallyImported;
					}
					else
					{
						br.Merge( ruleredBrSna );
					}
				}

				br.Merge( snaDalService.Br );
			}

			return br;
		}

		/// <summary>
		/// Adds each ZDH on its own, with its matching map object and the ZDH layer id. A failed
		/// add is merged and the loop continues. reallyImported counts only the adds that
		/// succeeded.
		/// </summary>
		public BusinessResult ImportZDHs( List<Common.Map.ZDH.ZDH> sendAdded, List<PVMapObject> sendAddedMapObjects, out int reallyImported)
		{
			var br = new BusinessResult();
			PVMapObject zdhMapObject = null;
			var tmp = new BusinessResult();
			Guid zdhLayer = Guid.Empty;
			reallyImported = 0;

			if ( sendAdded != null && sendAdded.Count > 0 )
			{				
				foreach( var zdhToAdd in sendAdded)
				{
					List<PVMapObject> zdhMapObjects = new List<PVMapObject>();
					ZDHCollection zdhs = new ZDHCollection();

					if (sendAddedMapObjects != null)
					{
						zdhMapObject = sendAddedMapObjects.FirstOrDefault( mo => mo.Id == zdhToAdd.MapObjectId );

						zdhMapObject.ObjectBusinessKindId = zdhToAdd.ObjectBusinessKindId;

						zdhMapObjects.Add( zdhMapObject );
					}					

					zdhs.Add(zdhToAdd);

					if ( zdhLayer == Guid.Empty )
					{
						// Loaded on the first ZDH only. Later iterations reuse zdhLayer while it
						// is non-empty.
						zdhLayer = SheetDalService.LoadSheetId( Concept.SheetZDH, tmp );
						br.Merge( tmp );
					}

					var brAdd = ZDHDalService.Add( zdhs, zdhMapObjects, zdhLayer, null );

					if ( brAdd.IsSuccess )
					{
						++reallyImported;
					}

					br.Merge( brAdd );
				}			
			}

			return br;
		}

		/// <summary>
		/// Adds and then updates, both into the same businessResult. A null or empty list leaves
		/// its counter at 0.
		/// </summary>
		public BusinessResult ImportInvoices( List<SupplyEntry> addedEntities, List<SupplyEntry> updatedEntities, out int reallyImported, out int reallyUpdated )
		{
			BusinessResult businessResult = new BusinessResult();
			reallyImported = 0;
			reallyUpdated = 0;

			if ( addedEntities != null && addedEntities.Count > 0 )
			{
				reallyImported = AddInvoices( addedEntities, businessResult );
			}
			if ( updatedEntities != null && updatedEntities.Count > 0 )
			{
				reallyUpdated = UpdateInvoices( updatedEntities, businessResult );
			}

			return businessResult;
		}

		/// <summary>
		/// For each entry it checks required fields, calls LoadSupplyEntry, runs the supply-entry
		/// checks and then the update. Each entry has its own result, so a failure only skips that
		/// entry, and its errors are copied into businessResult.
		/// </summary>
		private static int UpdateInvoices( List<SupplyEntry> updatedEntities, BusinessResult businessResult ) 
		{
			int reallyUpdated = 0;

			foreach ( var supplyEntryToUpdate in updatedEntities )
			{
				SupplyEntryCollection supplyEntryToUpdateCollection = new SupplyEntryCollection();
				
				BusinessResult businessResultImport = new SupplyEntryRule().CheckRequiredFields( supplyEntryToUpdate );

				if ( businessResultImport.IsSuccess )
				{
					LoadSupplyEntry( supplyEntryToUpdate, false );

					supplyEntryToUpdateCollection.Add( supplyEntryToUpdate );

					SupplyEntryRuleService.CheckSupplyEntry( supplyEntryToUpdateCollection, businessResultImport );
					if ( businessResultImport.IsSuccess )
					{
						SupplyEntryDalUpdater.Update( supplyEntryToUpdateCollection, SupplyEntryInfoLevel.Full, businessResultImport );
						if ( businessResultImport.IsSuccess )
						{
							reallyUpdated++;
						}
					}
				}
				UpdateBusinessResultWithViolationsForImportInvoices( businessResultImport, businessResult );
			}
			return reallyUpdated;
		}

		/// <summary>
		/// Same sequence as UpdateInvoices plus a CheckFields step, ending in
		/// SupplyEntryDalService.Add.
		/// </summary>
		private static int AddInvoices( List<SupplyEntry> addedEntities, BusinessResult businessResult )
		{
			SupplyEntryCollection supplyEntryToAddCollection;
			int reallyImported = 0;

			foreach ( var supplyEntryToAdd in addedEntities )
			{
				supplyEntryToAddCollection = new SupplyEntryCollection();
				var businessResultImport = new SupplyEntryRule().CheckRequiredFields( supplyEntryToAdd );
				if ( businessResultImport.IsSuccess )
				{
					// Replaces the required-fields result, which at this point held no failure.
					businessResultImport = SupplyEntryRule.CheckFields( supplyEntryToAdd );
					if ( businessResultImport.IsSuccess )
					{
						supplyEntryToAddCollection.Add( supplyEntryToAdd );
						SupplyEntryRuleService.CheckSupplyEntry( supplyEntryToAddCollection, businessResultImport );
						if ( businessResultImport.IsSuccess )
						{
							SupplyEntryDalService.Add( supplyEntryToAddCollection, businessResultImport );
							if ( businessResultImport.IsSuccess )
							{
								reallyImported++;
							}
						}
					}
				}

				UpdateBusinessResultWithViolationsForImportInvoices( businessResultImport, businessResult );
			}
			return reallyImported;
		}

		/// <summary>
		/// Copies only what AllErrors returns, added straight into Violations instead of through
		/// Merge.
		/// </summary>
		private static void UpdateBusinessResultWithViolationsForImportInvoices( BusinessResult importBusinessResult, BusinessResult returnBusinessResult )
		{
			foreach ( BusinessViolation errorViolationOriginal in importBusinessResult.AllErrors() )
			{
				returnBusinessResult.Violations.Add( errorViolationOriginal );
			};
		}

		/// <summary>
		/// Violations from the load are not returned. Callers see only the collection, or whatever
		/// Value holds if the load fails.
		/// </summary>
		public SupplyEntryCollection LoadInvoices( List<Guid> ids )
		{
			BusinessResult<SupplyEntryCollection> br = new BusinessResult<SupplyEntryCollection>();
			SupplyEntryDalService.Load( new SupplyEntryFilter { SupplyEntryInfoLevel = SupplyEntryInfoLevel.Full, IdsToLoad = ids, LoadingLevel = LoadingLevel.Full }, null, br );
			return br.Value;
		}

		public BusinessResult DeleteSupplyEntries( List<Guid> supplyEntries, SupplyEntryInfoLevel supplyEntryInfoLevel )
		{
			ParameterHelper.CheckNullParameter( supplyEntries, "supplyEntries" );
			ParameterHelper.CheckNullParameter( supplyEntryInfoLevel, "supplyEntryInfoLevel" );

			var businessResult = new BusinessResult();
			var brSupplyEntries = new BusinessResult<SupplyEntryCollection>();
			SupplyEntryDalService.Load( new SupplyEntryFilter { IdsToLoad = supplyEntries, SupplyEntryInfoLevel = SupplyEntryInfoLevel.Full, LoadingLevel = LoadingLevel.Full }, null, brSupplyEntries );
			foreach ( var supplyEntry in brSupplyEntries.Value )
			{
				supplyEntry.ItemSupplyEntries = null;
			}

			return businessResult;
		}

		/// <summary>
		/// Loads unit conversions, the supplies referenced by all item lines, and the unit list
		/// once. These are shared by every invoice. Invoices are imported only if all three loads
		/// succeeded. reallyImported sums item lines across invoices, not invoices.
		/// </summary>
		public BusinessResult ImportSupplyInvoices( List<SupplyEntry> sendAdded, out int reallyImported )
		{
			var businessResult = new BusinessResult();
			reallyImported = 0;
			Dictionary<Guid, decimal> unitConversions;
			// Loaded before the list is checked. It is needed by LoadSupplies to filter what may
			// be loaded.
			FunctionManager functionManager = ComputeRightDalService.GetFunctions( null, businessResult, false );
			if ( sendAdded != null && sendAdded.Count > 0 )
			{
				// On stocke les unitées de conversions dans le but d'éviter des accès en base récurrent avec des connexions différentes
				unitConversions = CommonUnitRuleDalService.GetUnitConversions( UnitUsageKinds.Supply, null, businessResult );

				// On charge les fournitures des lignes de produits économiques qui seront importées
				LoadSupplyService loadSupplyService = new LoadSupplyService();
				// The HashSet removes duplicate supply ids when several lines reference the same
				// supply.
				var suppliesToLoadIds = new HashSet<Guid>( sendAdded.SelectMany( item => item.ItemSupplyEntries ).Select( item => item.SupplyId ) );
				var lookupSupplyFilter = new LookupSupplyFilter() { IdsToLoad = suppliesToLoadIds, DataKinds = DataKinds.All, LoadingLevel = LoadingLevel.Full, SupplyCategories = SupplyCategories.Unknown };
				var brSupplies = loadSupplyService.LoadSupplies( lookupSupplyFilter, functionManager );
				businessResult.Merge( brSupplies );


				// On lit les unités (pour les fournitures destockées, on aura besoin de connaitre l'unité d'usage)
				LoadListService loadListService = new LoadListService();
				var filter = new LookupUnitFilter() { LoadingLevel = LoadingLevel.Complete };
				// LoadUnits reports through its own result, which is merged into businessResult so
				// the violations gathered above are kept in what this method returns.
				BusinessResult brUnits;
				var units = loadListService.LoadUnits( filter, out brUnits ).ToList();
				businessResult.Merge( brUnits );

				if ( businessResult.IsSuccess )
				{
					//--- import de chaque facture d'achat 
					foreach ( var supplyEntryToAdd in sendAdded )
					{
						reallyImported += ImportSupplyInvoice( businessResult, unitConversions, brSupplies, units, supplyEntryToAdd );
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Orders the item lines by SupplyOrder, computes each line's quantity and price, and sets
		/// its defaults. It then checks farm groups and writes the entry with Update at Full |
		/// CurrentPlanningActivity level. It returns the number of item lines written, or 0 if the
		/// check or the update failed.
		/// </summary>
		private static int ImportSupplyInvoice( BusinessResult businessResult, Dictionary<Guid, decimal> unitConversions, BusinessResult<LookupSupplyCollection> brSupplies, IEnumerable<Lanlavik.PV.Common.List.Unit.LookupUnit> units, SupplyEntry supplyEntryToAdd )
		{
			int reallyImported = 0;
			var businessResultImport = new BusinessResult();

			LoadSupplyEntry( supplyEntryToAdd, true );
			// OrderBy is deferred and reads the old collection. It is enumerated by AddRange
			// before the property is reassigned, because the new collection is created but still
			// empty when AddRange runs.
			IEnumerable<ItemSupplyEntry> orderedItemSupplyEntry = supplyEntryToAdd.ItemSupplyEntries.OrderBy( orderitem => orderitem.SupplyOrder );
			supplyEntryToAdd.ItemSupplyEntries = new ItemSupplyEntryCollection();
			supplyEntryToAdd.ItemSupplyEntries.AddRange( orderedItemSupplyEntry );

			foreach ( var itemSupplyEntryToAdd in supplyEntryToAdd.ItemSupplyEntries )
			{
				//--- Calcul du prix et quantité de la fourniture à partir du paramétrage de l'unité
				ComputeItemSupplyQuantityAndPrice( unitConversions, brSupplies, units, itemSupplyEntryToAdd );

				// Datas par défaut
				SupplyEntryRule.InitItemDefautValues( itemSupplyEntryToAdd, ( itemSupplyEntryToAdd.Id.IsNullOrEmpty() ) );
			}

			SupplyEntryCollection supplyEntryToAddCollection = new SupplyEntryCollection() { supplyEntryToAdd };
			BusinessResult businessResultCheck = SupplyEntryRuleService.CheckSuppliesFarmGroupId( supplyEntryToAddCollection );
			businessResult.Merge( businessResultCheck );
			if ( businessResultCheck.IsSuccess )
			{
				SupplyEntryDalUpdater.Update( supplyEntryToAddCollection, SupplyEntryInfoLevel.Full | SupplyEntryInfoLevel.CurrentPlanningActivity, businessResultCheck );
				businessResultImport.Merge( businessResultCheck );
				if ( businessResultCheck.IsSuccess )
				{
					// For example, an invoice with three item lines adds 3 on success.
					reallyImported += supplyEntryToAdd.ItemSupplyEntries.Count;
				}
			}

			businessResult.Merge( businessResultImport );

			return reallyImported;
		}
	}
}
