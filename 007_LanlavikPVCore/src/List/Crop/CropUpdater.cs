/*
 * Applies a batch of edited crops to the database inside one data-access session, then keeps
 * harvests, plots, phyto uses, export data and import/export associations consistent with each
 * crop's new state. Execute first loads the stored version of every crop, before any UPDATE runs,
 * so later steps can compare old and new values. For each crop it updates aspects, the harvest,
 * the PV.Crop row and the dependent data, and updates export data for every crop. All steps share
 * the BR result and stop once it holds a failure. The session is completed only when BR holds no
 * violations other than usage errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;

using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Tfi.Invalidater;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Supply.Phyto;

namespace Lanlavik.PV.Core.List.Crop
{
	/// <summary>
	/// Holds per-call state (BR, the not-exist result, ModifiedCropsIds), so one instance serves a
	/// single Execute run; Connect must be set before Execute.
	/// </summary>
	public sealed class CropUpdater
	{
		/// <summary>
		/// Backing field for BR, created lazily so callers may read or replace the result before or
		/// after Execute.
		/// </summary>
		private BusinessResult _br;
		public ConnectBase Connect { get; set; }
		public BusinessResult BR
		{
			get
			{
				if ( _br == null )
					_br = new BusinessResult();

				return _br;
			}
			set { _br = value; }
		}
		/// <summary>
		/// Collects "entity does not exist" errors apart from BR so they don't trip the
		/// BR.IsSuccess guards or block the commit check; Execute merges them into BR only after
		/// the session closes.
		/// </summary>
		private readonly BusinessResult _entityNotExistBR = new BusinessResult();
		/// <summary>
		/// When true, TfiInvalidater gets OnReferentialUpdate instead of OnUpdate, and GetQuery
		/// appends the MinistryCode propagation statement.
		/// </summary>
		public bool IsReferentialUpdate { get; set; }
		/// <summary>
		/// Filled by UpdateHarvest when a crop is redirected to an existing harvest: key is the id
		/// of the existing harvest, value is the crop's original id.
		/// </summary>
		public Dictionary<Guid, Guid> ModifiedCropsIds { get; } = new Dictionary<Guid, Guid>();

		/// <summary>
		/// The session is completed only if nothing but usage errors was reported, so a failure at
		/// any step leaves it uncompleted.
		/// </summary>
		public void Execute( IEnumerable<Common.List.Crop.Crop> crops, CropFilter cropFilter )
		{
			Guid? fertiCropId = null;
			using ( var ctx = new DataAccessSession<SqlDataExceptionHandlerCrop>( Connect, BR ) )
			{
				// Conversion factors loaded once and reused to convert yields to reference units
				// in SetSqlParameters, UpdateResidues and UpdateMeadowExports.
				var unitConversions = CommonUnitRuleDalService.GetUnitConversions( UnitUsageKinds.Crop, ctx.Connection, BR );

				// invalidating parts to make
				BR.Merge( TfiInvalidater.Execute( crops, IsReferentialUpdate ? InvalidationContext.OnReferentialUpdate : InvalidationContext.OnUpdate, ctx.Connection ) );


				// LoadCrops
				var cropById = LoadCrops( crops.Select( i => i.Id.Value ), ctx.Connection as Progiciel.Data.Connect );


				// Must run after LoadCrops and before any UPDATE so the stored IsVisible can still
				// be compared with the incoming one.
				DeleteIECropAssociations( crops, cropById, ctx.Connection as Progiciel.Data.Connect );


				// A crop skipped with continue still gets UpdateExportInfo, but a failed BR ends
				// the whole run at the next iteration.
				foreach ( var curCrop in crops )
				{
					if ( !BR.IsSuccess )
						return;

					// Description-related updates run only in returned-entities mode or when the
					// filter asks for the Description level.
					if ( cropFilter.FilterInfoLevels == FilterInfoLevels.ManagingReturnedEntities || cropFilter.CropInfoLevels.HasFlag( CropInfoLevels.Description ) )
					{
						// The crop's Id is captured here because UpdateHarvest may reassign
						// curCrop.Id; the captured value feeds UpdateCrop as the row key (@Id).
						fertiCropId = curCrop.Id;
						var aspectDs = new AspectDalService( SyncConcept.Phyto );
						aspectDs.UpdateAspects( false, new AspectCollection { curCrop.CropDescription.Aspect }, ctx.Connection as Progiciel.Data.Connect, BR );

						// isOKToContinue is false when the crop row is missing; it was then either
						// reported as not existing or inserted, so the remaining updates are
						// skipped.
						var isBotaSpeChanged = IsBotaSpeChanged( curCrop, cropFilter, ctx.Connection as Progiciel.Data.Connect, out var isOKToContinue );
						if ( !isOKToContinue )
							continue;

						// Runs before UpdateCrop so a harvest name conflict can swap curCrop.Id
						// before the row is written.
						UpdateHarvest( curCrop, cropFilter, isBotaSpeChanged, ctx );

						// False means the crop row was not found (or BR had already failed), so
						// the PAC, PER, visibility and plot steps are skipped.
						if ( !UpdateCrop( curCrop, cropFilter, fertiCropId, unitConversions, ctx.Connection ) )
							continue;

						// PAC and PER steps act only when their own info-level flags are set.
						UpdatePACCropInfo( curCrop, cropFilter.CropInfoLevels, ctx );
						UpdatePERCropInfo( curCrop, cropFilter.CropInfoLevels, ctx );
						UpdateInfoForNotVisibleCrop( curCrop, cropFilter.FilterInfoLevels, ctx.Connection );
						UpdatePlotIfBotaSpeChanged( cropFilter, ctx, curCrop, isBotaSpeChanged );
					}

					// Runs for every crop, whether or not the description branch above ran.
					UpdateExportInfo( curCrop, cropFilter, unitConversions, ctx.Connection );
				}

				// Runs once for the whole batch, comparing each crop's NationalId with the version
				// LoadCrops read before the updates.
				UpdatePhytoUses( crops, cropById, cropFilter, ctx.Connection );

				// Usage errors are tolerated; any other violation leaves the session uncompleted.
				if ( BR.AllViolationsExcept( BusinessErrorKindsPV.EntityRef.UsingError ) is { Count: 0 } )
					ctx.Complete();
			}

			// Not-exist errors join BR only after the session is closed, so they never block the
			// commit check above.
			BR.Merge( _entityNotExistBR );
		}

		/// <summary>
		/// Returns whether the incoming botanical species differs from the stored one;
		/// isOKToContinue tells the caller whether the crop row exists.
		/// </summary>
		private bool IsBotaSpeChanged( Common.List.Crop.Crop crop, CropFilter filter, Connect connect, out bool isOKToContinue )
		{
			isOKToContinue = true;
			if ( !BR.IsSuccess )
				return false;

			isOKToContinue = true;
			// A missing key in the lookup means no stored crop has this id.
			if ( !CropDalService.GetBotanicalSpeciesId( crop.Id.Value.Yield(), connect, BR ).TryGetValue( crop.Id.Value, out var prevBotaSpeId ) )
			{
				// In normal mode a missing crop is reported in the separate not-exist result; in
				// returned-entities mode it is inserted with AddCrops instead.
				if ( filter.FilterInfoLevels != FilterInfoLevels.ManagingReturnedEntities )
					_entityNotExistBR.EntitiesRef[crop].Violations.Add( BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist" );
				else
					BR.Merge( new CropDalService().AddCrops( new CropCollection { crop }, filter, connect ) );

				// The return value below is still computed against the default prevBotaSpeId, but
				// the caller discards it because isOKToContinue is false.
				isOKToContinue = false;
			}

			return crop.CropDescription.BotanicalSpecies.Id != prevBotaSpeId;
		}

		/// <summary>
		/// Applies side effects only when the crop is hidden (IsVisible == 0); each DAL call is
		/// followed by a BR check so a failure stops the chain.
		/// </summary>
		private void UpdateInfoForNotVisibleCrop( Common.List.Crop.Crop crop, FilterInfoLevels fil, ConnectBase connect )
		{
			if ( !BR.IsSuccess )
				return;

			if ( crop.CropDescription.IsVisible != 0 )
				return;

			CropDalService.SetIsVisibleForHarvest( false, crop.Id.Value, connect, BR );
			if ( !BR.IsSuccess )
				return;

			// Works from the botanical species, not the crop id, so the change is applied across
			// the harvests and seeds tied to that species.
			CropDalService.UpdateHarvestsAndSeedsVisibilityForLastNotVisibleCropWithThisBotaSpe( crop.CropDescription.BotanicalSpecies.Id, connect, BR );
			if ( !BR.IsSuccess )
				return;

			// The simulated update on seeds is skipped in returned-entities mode.
			if ( fil != FilterInfoLevels.ManagingReturnedEntities )
				CropDalService.SimulateUpdateOnSeedsForLastNotVisibleCropWithThisBotaSpe( crop.CropDescription.BotanicalSpecies.Id, connect, BR );
		}

		/// <summary>
		/// Rebuilds domain phyto uses for crops whose NationalId changed; e.g. a crop stored with
		/// NationalId X and sent with Y is deleted from and re-added to the phyto uses, while a
		/// crop absent from prevCrops is ignored.
		/// </summary>
		private void UpdatePhytoUses( IEnumerable<Common.List.Crop.Crop> crops, Dictionary<Guid, Common.List.Crop.Crop> prevCrops, CropFilter filter, ConnectBase connect )
		{
			if ( !BR.IsSuccess || filter.FilterInfoLevels == FilterInfoLevels.ManagingReturnedEntities ||
				 !filter.CropInfoLevels.HasFlag( CropInfoLevels.Description ) )
				return;

			var domainPhytoIds = new HashSet<Guid>();

			// Only crops found in the pre-update snapshot are compared.
			foreach ( var crop in crops )
				if ( prevCrops.ContainsKey( crop.Id.Value ) )
					if ( prevCrops[crop.Id.Value].CropDescription.NationalId != crop.CropDescription.NationalId )
						domainPhytoIds.Add( crop.Id.Value );

			if ( domainPhytoIds.Count > 0 )
			{

				// Delete then add, in this order, and the add is skipped if the delete failed.
				PhytoDalService.DeleteDomainPhytoUsesFromCropIds( domainPhytoIds, connect, BR );
				if ( !BR.IsSuccess )
					return;

				PhytoDalService.AddDomainPhytoUsesFromCropIds( domainPhytoIds, connect, BR );
			}
		}

		/// <summary>
		/// Resets the default PAC specification for the crop's botanical species when the
		/// PACSpecification level is requested.
		/// </summary>
		private void UpdatePACCropInfo( Common.List.Crop.Crop crop, CropInfoLevels infoLevels, DataAccessSession<SqlDataExceptionHandlerCrop> session )
		{
			if ( !BR.IsSuccess )
				return;

			if ( infoLevels.HasFlag( CropInfoLevels.PACSpecification ) )
				CropDalService.SetDefaultPACSpecificationIdForVariety( crop.CropDescription.BotanicalSpecies.Id, session.Connection, BR );
		}

		private void UpdatePERCropInfo( Common.List.Crop.Crop crop, CropInfoLevels infoLevels, DataAccessSession<SqlDataExceptionHandlerCrop> session )
		{
			if ( !BR.IsSuccess )
				return;

			// Writes the purchasing ERP association only when the PurchasingErp level is
			// requested.
			if ( infoLevels.HasFlag( CropInfoLevels.PurchasingErp ) )
				CropDalService.AddOrUpdatePERCropAssociation( crop, session.Connection, BR );
		}

		/// <summary>
		/// Updates the harvest sharing the crop's id; a name clash with another harvest either
		/// raises a name unicity error or redirects the crop to that harvest.
		/// </summary>
		private void UpdateHarvest( Common.List.Crop.Crop crop, CropFilter cropFilter, bool needUpdateBotanicalSpecies, DataAccessSession<SqlDataExceptionHandlerCrop> session )
		{
			if ( !BR.IsSuccess )
				return;

			// Nothing to do unless returned-entities mode is active, the main yield harvest rules
			// are requested, or the botanical species changed.
			if ( !( cropFilter.FilterInfoLevels == FilterInfoLevels.ManagingReturnedEntities
					|| cropFilter.CropInfoLevels.HasFlag( CropInfoLevels.CropMainYieldHarvestRules )
					|| needUpdateBotanicalSpecies ) )
				return;

			// The harvest is built with the crop's own Id, so crop and harvest share one
			// identifier.
			var harvest = new Common.Harvest.Harvest();
			harvest.Id = crop.Id.Value;
			harvest.HarvestDescription.Name = crop.CropDescription.Name;
			harvest.HarvestDescription.BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id;
			harvest.HarvestDescription.ImageId = crop.CropDescription.ImageId;

			var levels = HarvestInfoLevels.Description;

			// Reports any conflicting harvest as a Unicity violation in BR; its entity carries the
			// conflicting harvest's Id, used below.
			new HarvestRuleService().CheckHarvestUnicity( harvest, true, session.Connection as Progiciel.Data.Connect, BR );

			if ( BR.AllViolations( BusinessErrorKindsPV.EntityRef.Unicity ) is { Count: > 0 } )
			{
				var br = new BusinessResult();
				// Uses a local result so a failed check does not add to BR; on failure the method
				// just returns.
				var isCropUsedByPlot = CropDalService.IsCropUsedByPlot( crop.Id.Value, session.Connection, br );
				if ( !br.IsSuccess )
					return;

				// A crop already used by a plot cannot be redirected, so BR is replaced by a
				// single name unicity error carrying the crop and species names.
				if ( isCropUsedByPlot )
				{
					BR.EntitiesRef.Clear();
					var culturInfo = new[] {crop.CropDescription.Name, crop.CropDescription.BotanicalSpecies.Name};
					BR.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["Name"].Violations.Add( BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.UpdateCropNameUnicity", culturInfo );
					return;
				}

				// Dictionary.Add throws if the same existing harvest id is recorded twice in one
				// run.
				ModifiedCropsIds.Add( ( Guid )BR.EntitiesRef[0].IdEntity["Id"], crop.Id.Value );

				var oldCropId = crop.Id;
				// From here on crop.Id points to the existing harvest, while Execute still holds
				// the original id for the row update.
				crop.Id = ( Guid )BR.EntitiesRef[0].IdEntity["Id"];

				// The existing harvest becomes non-custom and the crop's former id becomes custom;
				// these calls report into the local result, not BR.
				CropDalService.SetIsCustomForHarvest( false, crop.Id.Value, session.Connection, br );
				if ( !br.IsSuccess )
					return;

				CropDalService.SetIsCustomForHarvest( true, oldCropId.Value, session.Connection, br );
				if ( !br.IsSuccess )
					return;

				// The unicity violation has been resolved by the redirect, so it is cleared from
				// BR before returning.
				BR.EntitiesRef.Clear();
				return;
			}

			//Not very pretty, but reloading cropYieldUnit only if it's necessary
			var unitKindChanged = CropDalService.IsUnitKindChanged( crop.Id.Value, crop.CropDescription.YieldUnitId, session.Connection, BR );
			if ( !BR.IsSuccess )
				return;

			// The crop main unit description is reloaded and the harvest unit set only when the
			// yield unit kind changed.
			if ( unitKindChanged )
			{
				levels = levels | HarvestInfoLevels.HarvestCropMainHarvestRule_LoadCropMainUnitDescription;
				harvest.HarvestDescription.UnitId = crop.CropDescription.YieldUnitId;
			}

			// Description is always updated; the unit level is added only in the changed-unit case
			// above.
			BR.Merge( HarvestDalService.UpdateHarvests( new HarvestCollection { harvest }
				, new HarvestFilter { InfoLevels = levels, FilterInfoLevels = cropFilter.FilterInfoLevels }
				, session.Connection as Progiciel.Data.Connect ) );
		}

		/// <summary>
		/// Removes import/export associations for crops that have just become hidden: IsVisible is
		/// 0 now, the crop existed before, and its stored IsVisible differed; a crop that was
		/// already hidden is left alone.
		/// </summary>
		private void DeleteIECropAssociations( IEnumerable<Common.List.Crop.Crop> currentCrops, Dictionary<Guid, Common.List.Crop.Crop> prevCrops, Connect connect )
		{
			if ( !BR.IsSuccess )
				return;

			IEDalService.DeleteAssociations(
				DeleteMode.FromBusinessIds
				, currentCrops
					.Where( item => item.CropDescription.IsVisible == 0 )
					.Where( item => prevCrops.ContainsKey( item.Id.Value ) )
					.Where( item => !( prevCrops[item.Id.Value].CropDescription.IsVisible == item.CropDescription.IsVisible ) )
					.Select( item => item.Id.Value )
					.ToList()
				, Concept.Phyto
				, connect
				, BR
			);
		}

		/// <summary>
		/// Only acts when the botanical species changed; plot data tied to the old species is then
		/// cleared.
		/// </summary>
		private void UpdatePlotIfBotaSpeChanged( CropFilter cropFilter, DataAccessSession<SqlDataExceptionHandlerCrop> session, Common.List.Crop.Crop crop, bool needUpdateBotanicalSpecies )
		{
			if ( !BR.IsSuccess )
				return;

			//Si BotaSpe changé, on supprime les données rattachées qui ne sont pas cohérentes
			if ( needUpdateBotanicalSpecies )
			{
				//Ici on met à jour le harvest après la culture selon l’unité utilisée
				var brTemp = new BusinessResult();
				var harvest = new Common.Harvest.Harvest
				{
					Id = crop.Id.Value, HarvestDescription = new HarvestDescription
					{
						Name = crop.CropDescription.Name, UnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id
					}
				};

				// The unit check reports into a scratch result; its errors are not merged into BR
				// and only decide whether the harvest is rewritten.
				new HarvestRuleService().CheckHarvestUnit( harvest, session.Connection as Progiciel.Data.Connect, brTemp );
				// When the harvest's unit fails the check for the new species, the harvest is
				// updated with the crop's yield unit and its unit description reloaded.
				if( brTemp.HasViolations(BusinessViolationLevel.Error)) 
					BR.Merge( HarvestDalService.UpdateHarvests( new HarvestCollection { harvest }
						, new HarvestFilter { InfoLevels = HarvestInfoLevels.HarvestCropMainHarvestRule_LoadCropMainUnitDescription, FilterInfoLevels = cropFilter.FilterInfoLevels }
						, session.Connection as Progiciel.Data.Connect ) );

				// Selects every defined, non-deleted plot using this crop, with no default filter
				// settings applied.
				var idsPlot = PlotDalService.LoadPlotIds( new PlotFilter { DefaultFilterSettings = null, CropIds = crop.Id.Value.Yield().ToList() }, PVPlotKinds.AnyDefinedNotDeleted, session.Connection as Progiciel.Data.Connect, BR );
				PlotDalService.ClearVariety( idsPlot, session.Connection as Progiciel.Data.Connect, BR );
				PlotDalService.ClearInvalidCropDestination( idsPlot, session.Connection as Progiciel.Data.Connect, BR );
				BR.Merge( WanakaOrderDalService.DeleteOrderPlotIfBotanicalSpeciesChanged( idsPlot, crop.CropDescription.BotanicalSpecies.Id, session.Connection ) );
			}

		}

		/// <summary>
		/// Loads the stored crops keyed by Id; on an earlier failure it returns an empty
		/// dictionary, so later comparisons find no previous crops.
		/// </summary>
		public Dictionary<Guid, Common.List.Crop.Crop> LoadCrops( IEnumerable<Guid> cropIds, Connect connect )
		{
			if ( !BR.IsSuccess )
				return new Dictionary<Guid, Common.List.Crop.Crop>();

			Dictionary<Guid, Common.List.Crop.Crop> cropById;
			//Permet d’aller chercher toutes les cultures dans le cas d'une substitution de liste
			if ( SyncSqlQueryService.CurrentSyncContext is { LoadingMode: LoadingMode.NewOnly } )
			{
				// A NewOnly sync context is switched to All for this load so every crop is found,
				// then the previous mode is restored.
				var previousLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.All;
				var prevCropColl = CropDalService.LoadCrops( new CropFilter
				{
					Ids = new HashSet<Guid>( cropIds ),
					LoadingLevel = LoadingLevel.ExceptUser,
				}, connect, BR );
				cropById = prevCropColl.ToDictionary( i => i.Id.Value );
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = previousLoadingMode;
			}
			else
			{
				var filter = new CropFilter
				{
					Ids = new HashSet<Guid>( cropIds ),
					LoadingLevel = LoadingLevel.ExceptUser,
				};
				// When the function right with this code is not None, purchasing ERP data is
				// loaded as well.
				if ( !FunctionManagerServerHelper.IsRightTypeNone( FunctionManager.Instance, "275" ) )
					filter.CropInfoLevels = CropInfoLevels.PurchasingErp;

				cropById = CropDalService.LoadCrops( filter, connect, BR ).ToDictionary( i => i.Id.Value );
			}

			return cropById;
		}

		/// <summary>
		/// Writes residues and meadow exports, converting with unitConversions; each part is
		/// written only when its list is non-empty.
		/// </summary>
		public void UpdateExportInfo( Common.List.Crop.Crop crop, CropFilter cropFilter, Dictionary<Guid, decimal> unitConversions, ConnectBase connect )
		{
			if ( !BR.IsSuccess )
				return;

			//=================================
			// Update Crop Export
			//=================================
			if ( cropFilter.FilterInfoLevels == FilterInfoLevels.ManagingReturnedEntities || cropFilter.CropInfoLevels.HasFlag( CropInfoLevels.CropExport ) )
			{
				// A null CropExport leaves export data untouched.
				if ( crop.CropExport != null )
				{
					// An empty list is treated like null: that part is not written.
					var hasResidue = crop.CropExport.Residues != null && crop.CropExport.Residues.Any();
					var hasMeadow = crop.CropExport.MeadowExports != null && crop.CropExport.MeadowExports.Any();

					if ( hasResidue )
					{
						CropDalService.UpdateResidues( crop.Id.Value, crop.CropDescription.YieldUnitId, crop.CropExport.Residues
							, crop.CropDescription.ResidueYieldUnitId, unitConversions, connect, BR );

						if ( !BR.IsSuccess )
							return;
					}

					if ( hasMeadow )
					{
						CropDalService.UpdateMeadowExports( crop.Id.Value, crop.CropDescription.YieldUnitId, crop.CropExport.MeadowExports, unitConversions, connect, BR );
						if ( !BR.IsSuccess )
							return;
					}

					// When export data was written but the Description level is absent, the
					// PV.Crop row for this crop is locked through the sync context.
					if ( ( hasResidue || hasMeadow ) && !cropFilter.CropInfoLevels.HasFlag( CropInfoLevels.Description ) )
						BR.Merge( SyncSqlQueryService.LockRecordWithSyncContext( SyncConcept.Phyto, "PV.Crop", new List<TableKeyColumn>
							{
								new () { Name = "CropId", Value = crop.Id.ToString() }
							},
							connect ) );
				}
			}

		}

		private string GetQuery()
		{
			var sql = new StringBuilder();

			sql.AppendLine( @"UPDATE PV.Crop SET
EDISowingPeriodCode = @EDISowingPeriodCode,
EDISpeciesQualifierCode = @EDISpeciesQualifierCode,
ImageId = @ImageId,
UnitId = @UnitId, 
NationalCropId = @NationalCropId,
IsPerennial = @IsPerennial,
ObjectiveYield = @ObjectiveYield,
EstimatedSowingDate = @EstimatedSowingDate,
EstimatedHarvestDate = @EstimatedHarvestDate,
FertiCropId = @FertiCropId,
PACCropId = @PACCropId,
IsVisible = @IsVisible,
Code = @Code,
CodeRN = @CodeRN,
CropDestinationId = @CropDestinationId,
ResiduesId = @ResiduesId,
DestructionModeId = @DestructionModeId,
RegrowthId = @RegrowthId,
MinistryCode = @MinistryCode,
PACSpecificationId = @PACSpecificationId,
ResidueYield = @ResidueYield,
ResidueYieldUnitId = @ResidueYieldUnitId,
IsExportMethodWithCropResidue = @IsExportMethodWithCropResidue,
IsExportedGrapeStalks = @IsExportedGrapeStalks,
SiexCode = @SiexCode
WHERE DomainId = @DomainId
AND CropId = @Id;" );

			// For a referential update, copies the referential crop's MinistryCode to every crop
			// whose NationalCropId points to it.
			if ( IsReferentialUpdate )
			{
				sql.AppendLine();
				// ISNULL maps NULL to '' on both sides, so NULL and '' count as equal and are not
				// rewritten; a referential 'A' against a NULL user value compares 'A' with '' and
				// updates.
				sql.AppendLine( @"UPDATE User_Crop
SET User_Crop.MinistryCode = Ref_Crop.MinistryCode
FROM PV.Crop User_Crop
INNER JOIN PV.Crop Ref_Crop ON User_Crop.NationalCropId = Ref_Crop.CropId
WHERE Ref_Crop.CropId = @Id
AND Ref_Crop.DomainId = @DomainId
AND ISNULL(Ref_Crop.MinistryCode, '') <> ISNULL(User_Crop.MinistryCode, '');" );
			}

			return sql.ToString();
		}

		private static void SetSqlParameters( Guid? oldCropId, Dictionary<Guid, decimal> unitConversions, Common.List.Crop.Crop crop, Guid? fertiCropId, IDataParameterCollection parameters )
		{
			parameters.Add( SqlQueryService.CreateDomainIdParameter() );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@Id", oldCropId.Value ) );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@CropId", crop.Id.Value ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@Name", crop.CropDescription.Name ) );
			parameters.Add( SqlQueryService.CreateIntParameter( "@BotanicalSpeciesId", crop.CropDescription.BotanicalSpecies.Id ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@EDISowingPeriodCode", crop.CropDescription.SowingPeriodCode ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@EDISpeciesQualifierCode", crop.CropDescription.SpeciesQualifierCode ) );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@NationalCropId", crop.CropDescription.NationalId ) );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@ImageId", crop.CropDescription.ImageId ) );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@UnitId", crop.CropDescription.YieldUnitId ) );
			// ObjectiveYield is stored in the reference unit, converted from the crop's yield unit
			// with the preloaded conversion map; ResidueYield below uses its own residue unit.
			parameters.Add( SqlQueryService.CreateDecimalParameter( "@ObjectiveYield", CommonUnitRuleDalService.ConvertToReferenceUnit( crop.CropDescription.YieldUnitId, crop.CropDescription.ObjectiveYield, unitConversions ) ) );
			parameters.Add( SqlQueryService.CreateIntParameter( "@IsPerennial", ( int )crop.CropDescription.IsPerennial ) );
			parameters.Add( SqlQueryService.CreateDateParameter( "@EstimatedSowingDate", crop.CropDescription.EstimatedSowingDate ) );
			parameters.Add( SqlQueryService.CreateDateParameter( "@EstimatedHarvestDate", crop.CropDescription.EstimatedHarvestDate ) );
			parameters.Add( SqlQueryService.CreateIntParameter( "@IsCustom", 0 ) );
			// The caller passes null here when the FertiCropId is null or empty, so the column is
			// written as NULL.
			parameters.Add( SqlQueryService.CreateNullableGuidParameter( "@FertiCropId", fertiCropId ) );
			parameters.Add( SqlQueryService.CreateNullableGuidParameter( "@PACCropId", crop.CropDescription.PACCropId ) );
			parameters.Add( SqlQueryService.CreateIntParameter( "@IsVisible", ( int )crop.CropDescription.IsVisible ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@Code", crop.CropDescription.Code ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@CodeRN", crop.CropDescription.CodeRN ) );
			parameters.Add( SqlQueryService.CreateNullableIntParameter( "@CropDestinationId", crop.CropDescription.CropDestinationId ) );
			parameters.Add( SqlQueryService.CreateNullableIntParameter( "@ResiduesId", crop.CropDescription.ResiduesId ) );
			parameters.Add( SqlQueryService.CreateNullableIntParameter( "@DestructionModeId", crop.CropDescription.DestructionModeId ) );
			parameters.Add( SqlQueryService.CreateNullableIntParameter( "@RegrowthId", crop.CropDescription.RegrowthId ) );
			parameters.Add( SqlQueryService.CreateStringParameter( "@MinistryCode", crop.CropDescription.MinistryCode ) );
			parameters.Add( SqlQueryService.CreateNullableGuidParameter( "@PACSpecificationId", crop.CropDescription.PACSpecificationId ) );
			parameters.Add( SqlQueryService.CreateDecimalParameter( "@ResidueYield", CommonUnitRuleDalService.ConvertToReferenceUnit( crop.CropDescription.ResidueYieldUnitId, crop.CropDescription.ResidueYield, unitConversions ) ) );
			parameters.Add( SqlQueryService.CreateGuidParameter( "@ResidueYieldUnitId", crop.CropDescription.ResidueYieldUnitId ) );
			parameters.Add( SqlQueryService.CreateBoolParameter( "@IsExportMethodWithCropResidue", crop.CropDescription.IsExportMethodWithCropResidue ) );
			parameters.Add( SqlQueryService.CreateBoolParameter( "@IsExportedGrapeStalks", crop.CropDescription.IsExportedGrapeStalks ) );
			// SiexCode becomes null when the crop has no CuadernoInfo.
			parameters.Add( SqlQueryService.CreateStringParameter( "@SiexCode", crop.CuadernoInfo?.SiexCode ) );
		}

		/// <summary>
		/// Updates the PV.Crop row keyed by oldCropId in its own session on the given connection;
		/// returns false when BR had already failed or no row matched.
		/// </summary>
		private bool UpdateCrop( Common.List.Crop.Crop crop, CropFilter cropFilter, Guid? oldCropId, Dictionary<Guid, decimal> unitConversions, ConnectBase connect )
		{
			if ( !BR.IsSuccess )
				return false;

			// An empty FertiCropId is normalised to null.
			Guid? fertiCropId = !crop.CropDescription.FertiCropId.IsNullOrEmpty() ? crop.CropDescription.FertiCropId : null;

			using ( var ctx = new DataAccessSession<SqlDataExceptionHandlerCrop>( connect, BR ) )
			{
				using ( var cmd = ctx.CreateSqlCommand( GetQuery() ) )
				{
					SetSqlParameters( oldCropId, unitConversions, crop, fertiCropId, cmd.Parameters );
					SyncSqlQueryService.UseContextInQuery( SyncConcept.Phyto, cmd );
					// Zero affected rows means no crop with that id exists in the domain.
					if ( cmd.ExecuteNonQuery().CommandResult == 0 )
					{
						// As in IsBotaSpeChanged: report not-exist in normal mode, insert the crop
						// in returned-entities mode.
						if ( cropFilter.FilterInfoLevels != FilterInfoLevels.ManagingReturnedEntities )
							_entityNotExistBR.EntitiesRef[crop].Violations.Add( BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error
								, "Common.Message.ErrorEntityNotExist" );
						else
							BR.Merge( new CropDalService().AddCrops( new CropCollection { crop }, cropFilter, ctx.Connection ) );

						// Returning false skips the remaining per-crop steps in Execute.
						return false;
					}
				}

				// The inner session is completed only if BR is still successful.
				if ( BR.IsSuccess )
					ctx.Complete();
			}

			return true;
		}
	}
}
