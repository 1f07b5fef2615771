/*
 * Loads, writes and copies SIE records through SIEDalService. Every public method opens a
 * DataAccessSession bound to a BusinessResult and gives the DAL that same result as Br, so DAL
 * errors land where IsSuccess is checked. Complete is called only when that result still reports
 * success; early returns leave the session without Complete. CopySIE loads the selected source SIE
 * and then branches on the destination sheet kind: it either builds secondary objects or builds
 * new SIE records from clones. CopyToAnotherHarvestYear deletes a farm's SIE in the destination
 * year and replaces them with clones from the source year, all in one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.SIE
{
    using SIE = Lanlavik.PV.Common.Map.SIE.SIE;

    /// <summary>
    /// Service de données pour les SIE
    /// </summary>
    public class InputSIEService : ServiceBase, IInputSIEService
    {
        #region Load

        public BusinessResult<SIECollection> Load( SIEFilter filter )
        {
            // Load has no DAL state of its own: one SIEDalService is built per call on the session
            // connection, and the loaded collection is stored in Value whether or not errors were
            // recorded.
            BusinessResult<SIECollection> businessResult = new BusinessResult<SIECollection>();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>( businessResult ) )
            {
                SIEDalService dal = new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = businessResult };
                businessResult.Value = dal.LoadNoSync( filter );
                if ( businessResult.IsSuccess )
                {
                    // Complete is reached only when the DAL recorded no error in businessResult
                    // during the load.
                    session.Complete();
                }
            }
            return businessResult;
        }

        #endregion

        #region Modifications (Add, Update, Delete)

        /// <inheritdoc/>
        public BusinessResult Add( IList<SIEMapObject> sieList )
        {
            BusinessResult businessResult = new BusinessResult();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult) )
            {
                new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = businessResult }.Add( sieList );
                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <inheritdoc/>
        public BusinessResult Update( IList<SIEMapObject> sieList )
        {
            BusinessResult businessResult = new BusinessResult();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult) )
            {
                new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = businessResult }.Update( sieList );
                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <inheritdoc/>
        public BusinessResult Delete( SIEFilter filter )
        {
            BusinessResult businessResult = new BusinessResult();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult) )
            {
                new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = businessResult }.Delete( filter );
                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <inheritdoc/>
        public BusinessResult Update( IList<SIEMapObject> added, IList<SIEMapObject> updated, IList<Guid> deleted )
        {
            BusinessResult businessResult = new BusinessResult();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult) )
            {
                SIEDalService dal = new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = businessResult };

                // The order is fixed: deletions, then additions, then updates, all on one DAL and
                // one session. All three calls run unconditionally, and Complete is checked once
                // afterwards, so an error from any step prevents completion for the whole batch.
                dal.Delete( deleted );
                dal.Add( added );
                dal.Update( updated );

                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }
            
            return businessResult;
        }
        #endregion

        #region Copie

        /// <inheritdoc/>
        public BusinessResult<CopyToResult> CopySIE( HashSet<Guid> ids, CopyToSettings copyToSettings )
        {
            BusinessResult<CopyToResult> businessResult = new BusinessResult<CopyToResult>();

            // The session and the DAL are bound to sieCollectionResult, not to businessResult, so
            // load errors are recorded there and copied across with Merge below.
            BusinessResult<SIECollection> sieCollectionResult = new BusinessResult<SIECollection>();
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(sieCollectionResult) )
            {
                SIEDalService sieDalService = new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = sieCollectionResult };

                // Ids limits the load to the requested SIE on the source sheet; farm, farm group
                // and harvest year narrow it further.
                SIEFilter sieFilter = new SIEFilter { SheetId = copyToSettings.SourceSheetId, Ids = ids };
                sieFilter.DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmIds = copyToSettings.SourceFarmIds,
                    FarmGroupIds = copyToSettings.SourceFarmGroupIds,
                    HarvestYearId = copyToSettings.SourceHarvestYearId,
                };

                sieCollectionResult.Value = sieDalService.LoadNoSync( sieFilter );
                if ( !sieCollectionResult.IsSuccess )
                {
                    // The caller reads Value, so a failed load returns an empty copy result.
                    businessResult.Value = new CopyToResult();
                    businessResult.Merge( sieCollectionResult );
                    return businessResult;
                }

                // Only SeedSpreading, FERTILE_COSTS and SIE are handled. Any other kind leaves
                // businessResult as the instance created at the top of the method, and its
                // IsSuccess alone decides completion.
                switch ( copyToSettings.DestinationSheetKindKind )
                {
                    case SheetBusinessKindKind.SeedSpreading:
                    case SheetBusinessKindKind.FERTILE_COSTS:
                        // The helper returns its own result, which replaces businessResult. The
                        // load errors do not need to be carried over because a failed load has
                        // already returned above.
                        businessResult = CopyToSecondaryObjects( session.Connection as Progiciel.Data.Connect, sieCollectionResult.Value, copyToSettings );
                        break;
                    case SheetBusinessKindKind.SIE:
                        businessResult = CopyToSIE( sieCollectionResult.Value, copyToSettings, session.Connection as Progiciel.Data.Connect );
                        break;
                }

                // Completion depends on the result returned by the copy; a failed load has
                // returned above.
                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Copie de SIE vers les objets secondaires
        /// </summary>
        /// <param name="connect">La connexion</param>
        /// <param name="sieList">La liste des SIE</param>
        /// <param name="copyToSettings">Les options de copie</param>
        /// <returns>Le résultat de la copie</returns>
        private static BusinessResult<CopyToResult> CopyToSecondaryObjects( Progiciel.Data.Connect connect, List<SIE> sieList, CopyToSettings copyToSettings )
        {
            // NameGenerated is always false here because names are copied unchanged from the
            // source SIE.
            BusinessResult<CopyToResult> businessResult = new BusinessResult<CopyToResult>();
            businessResult.Value = new CopyToResult { NameGenerated = false };

            // Map objects are loaded for every source SIE from the source sheet. Load errors go
            // into businessResult and stop the copy before anything is written.
            List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects( sieList.Select( item => item.MapObjectId ).ToList(), copyToSettings.SourceSheetId, connect, businessResult );
            if ( !businessResult.IsSuccess )
            {
                return businessResult;
            }

            // ToDictionary requires unique ids. Every SIE's MapObjectId must be among the loaded
            // objects, or the lookup in the loop throws.
            Dictionary<Guid, PVMapObject> mapObjectById = mapObjects.ToDictionary( item => item.Id );

            // With no destination farm group, the link level is FarmPrsFarmGrp and FarmGroupId
            // stays null. With a group id, the level is FarmGroup and that id is stored. The same
            // level is passed to the DAL's Add.
            RightLinkLevel rightLinkLevel = GuidHelper.IsNullOrEmpty( copyToSettings.DestinationFarmGroupId ) ? RightLinkLevel.FarmPrsFarmGrp : RightLinkLevel.FarmGroup;

            List<SecondaryObjectMapObject> secondaryObjects = new List<SecondaryObjectMapObject>();
            foreach ( SIE item in sieList )
            {
                SecondaryObjectMapObject secondaryObjectMapObject = new SecondaryObjectMapObject();

                secondaryObjectMapObject.SecondaryObject = new SecondaryObject();
                secondaryObjectMapObject.SecondaryObject.Id = Guid.NewGuid();
                secondaryObjectMapObject.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                secondaryObjectMapObject.SecondaryObject.Name = item.Name;
                secondaryObjectMapObject.SecondaryObject.Comment = item.Comment;
                secondaryObjectMapObject.SecondaryObject.FarmGroupId = rightLinkLevel == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : (Guid?)null;
                // A fresh map-object id is generated here and also written to MapObject.Id below,
                // which keeps the new secondary object linked to its geometry.
                secondaryObjectMapObject.SecondaryObject.MapObjectId = Guid.NewGuid();

                // The dictionary instance itself is reused, not copied. Its Id, business kind and
                // sheet are overwritten, so the source geometry is inserted as a new object on the
                // destination sheet.
                secondaryObjectMapObject.MapObject = mapObjectById[item.MapObjectId];
                secondaryObjectMapObject.MapObject.Id = secondaryObjectMapObject.SecondaryObject.MapObjectId;
                secondaryObjectMapObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                secondaryObjectMapObject.MapObject.SheetId = copyToSettings.DestinationSheetId;
                secondaryObjects.Add( secondaryObjectMapObject );
            }
            SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService { Connect = connect, Br = businessResult };
            // The DAL records its errors in businessResult through Br. The id lists are therefore
            // filled only when the insert succeeded.
            secondaryObjectDalService.Add( secondaryObjects, rightLinkLevel );

            if ( !businessResult.IsSuccess )
            {
                return businessResult;
            }

            // Both lists follow the order of sieList. For three source SIE, each list holds three
            // new Guids, one pair per source.
            businessResult.Value.CopiedMapObjectIds = secondaryObjects.Select( item => item.SecondaryObject.MapObjectId ).ToList();
            businessResult.Value.CopiedIds = secondaryObjects.Select( item => item.SecondaryObject.Id ).ToList();

            return businessResult;
        }

        /// <summary>
        /// Copie de SIE vers les SIE
        /// </summary>
        /// <param name="sieList">La liste des SIE</param>
        /// <param name="copyToSettings">Les options de copie</param>
        /// <param name="connect">La connexion</param>
        /// <returns>Le résultat de la copie</returns>
        private static BusinessResult<CopyToResult> CopyToSIE( List<SIE> sieList, CopyToSettings copyToSettings, Progiciel.Data.Connect connect )
        {
            BusinessResult<CopyToResult> businessResult = new BusinessResult<CopyToResult>();
            businessResult.Value = new CopyToResult { NameGenerated = false };

            List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects( sieList.Select( item => item.MapObjectId ).ToList(), copyToSettings.SourceSheetId, connect, businessResult );
            if ( !businessResult.IsSuccess )
            {
                return businessResult;
            }

            Dictionary<Guid, PVMapObject> mapObjectById = mapObjects.ToDictionary( item => item.Id );

            SIEDalService sieDalService = new SIEDalService { Connect = connect, Br = businessResult };
            // The SIE kind for the copies is the first fully loaded SIE-sheet kind whose
            // ObjectBusinessKindId equals the destination kind. If no kind matches, the value is
            // 0.
            int defaultSIEKindId = sieDalService.LoadSIEKinds( new LookupSIEKindFilter { LoadingLevel = LoadingLevel.Full, SIEKindSheet = SIEKindSheet.SIE } ).FirstOrDefault( sK => sK.ObjectBusinessKindId == copyToSettings.DestinationObjectBusinessKindId )?.Id ?? 0;
            List<LookupIAEKind> hiddenIaeKindList = sieDalService.LoadIAEKinds( new LookupIAEKindFilter { SIEKindSheet = SIEKindSheet.SIE } );
            // The IAE kinds are indexed by Id for ClearHiddenIaeKind. Duplicate ids would make
            // ToDictionary throw.
            Dictionary<int, LookupIAEKind> hiddenIaeKindById = hiddenIaeKindList.ToDictionary( item => item.Id );

            List<SIEMapObject> copiedSieList = new List<SIEMapObject>();
            foreach ( SIE item in sieList )
            {
                SIEMapObject sieItem = new SIEMapObject();
                // The clone keeps the source data. Only the identity, the map-object link, the
                // business kind, the farm, the harvest year and the SIE kind are replaced.
                sieItem.Sie = item.Clone();
                sieItem.Sie.Id = Guid.NewGuid();
                sieItem.Sie.MapObjectId = Guid.NewGuid();
                sieItem.Sie.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                sieItem.Sie.FarmId = copyToSettings.DestinationFarmId;
                sieItem.Sie.HarvestYearId = copyToSettings.DestinationHarvestYearId;
                sieItem.Sie.SIEKindId = defaultSIEKindId;

                // As in the secondary-object copy, the loaded map object is mutated to carry the
                // new id, kind and destination sheet.
                sieItem.MapObject = mapObjectById[item.MapObjectId];
                sieItem.MapObject.Id = sieItem.Sie.MapObjectId;
                sieItem.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                sieItem.MapObject.SheetId = copyToSettings.DestinationSheetId;
                copiedSieList.Add( sieItem );
            }

            // Applied to the clones after every destination value is set and just before
            // insertion, so the rule sees the final records that Add writes.
            SIERule.ClearHiddenIaeKind( copiedSieList.Select( item => item.Sie ), hiddenIaeKindById );

            sieDalService.Add( copiedSieList );

            if ( !businessResult.IsSuccess )
            {
                return businessResult;
            }

            businessResult.Value.CopiedMapObjectIds = copiedSieList.Select( item => item.Sie.MapObjectId ).ToList();
            businessResult.Value.CopiedIds = copiedSieList.Select( item => item.Sie.Id ).ToList();

            return businessResult;
        }
        #endregion

        #region Copie vers une autre année culturale

        /// <inheritdoc/>
        public BusinessResult CopyToAnotherHarvestYear( Guid farmId, Guid sourceHarvestYearId, Guid destinationHarvestYearId )
        {
            BusinessResult businessResult = new BusinessResult();

            BusinessResult<SIECollection> sieCollectionResult = new BusinessResult<SIECollection>();
            // The DAL is bound to sieCollectionResult. Each DAL step is therefore followed by a
            // Merge into businessResult, which is the result this method checks and returns.
            using ( DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(sieCollectionResult) )
            {
                SIEDalService sieDalService = new SIEDalService { Connect = session.Connection as Progiciel.Data.Connect, Br = sieCollectionResult };
                Dictionary<int, LookupIAEKind> hiddenIaeKindById = sieDalService.LoadIAEKinds( new LookupIAEKindFilter { SIEKindSheet = SIEKindSheet.SIE } ).ToDictionary( item => item.Id );

                SIEFilter sieFilter = new SIEFilter();
                // FarmGroupIds is null, so the selection is one farm in the source harvest year.
                sieFilter.DefaultFilterSettings = new DefaultFilterSettings
                {
                    FarmIds = new List<Guid> { farmId },
                    FarmGroupIds = null,
                    HarvestYearId = sourceHarvestYearId
                };

                sieCollectionResult.Value = sieDalService.LoadNoSync( sieFilter );
                businessResult.Merge( sieCollectionResult );

                if ( !businessResult.IsSuccess )
                {
                    return businessResult;
                }

                // The map objects are loaded by the ids of the loaded SIE. Their errors go
                // straight into businessResult, so no Merge follows.
                List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects( sieCollectionResult.Value.Select( item => item.MapObjectId ).ToList(), Guid.Empty, session.Connection as Progiciel.Data.Connect, businessResult );
                if ( !businessResult.IsSuccess )
                {
                    return businessResult;
                }

                // Every loaded SIE must have its map object in this dictionary, or the lookup in
                // the loop throws.
                Dictionary<Guid, PVMapObject> mapObjectById = mapObjects.ToDictionary( item => item.Id );

                // The same filter is reused with only the year switched, so Delete receives the
                // same farm with the destination year. Existing destination SIE are removed before
                // the copies are added.
                sieFilter.DefaultFilterSettings.HarvestYearId = destinationHarvestYearId;
                sieDalService.Delete( sieFilter );
                // Delete reports through Br, which is sieCollectionResult, so it is merged again.
                // Errors merged earlier are already in businessResult.
                businessResult.Merge( sieCollectionResult );

                if ( !businessResult.IsSuccess )
                {
                    return businessResult;
                }

                List<SIEMapObject> sieList = new List<SIEMapObject>();
                foreach ( SIE item in sieCollectionResult.Value )
                {
                    SIEMapObject sieItem = new SIEMapObject();
                    sieItem.Sie = item.Clone();
                    sieItem.Sie.Id = Guid.NewGuid();
                    sieItem.Sie.MapObjectId = Guid.NewGuid();
                    // Unlike CopyToSIE, only the ids and the harvest year change. The farm, kinds
                    // and map-object sheet stay those of the source.
                    sieItem.Sie.HarvestYearId = destinationHarvestYearId;

                    sieItem.MapObject = mapObjectById[item.MapObjectId];
                    sieItem.MapObject.Id = sieItem.Sie.MapObjectId;
                    sieList.Add( sieItem );
                }

                SIERule.ClearHiddenIaeKind( sieList.Select( item => item.Sie ), hiddenIaeKindById );

                sieDalService.Add( sieList );
                // This Merge picks up Add errors and decides whether Complete is called.
                businessResult.Merge( sieCollectionResult );

                if ( businessResult.IsSuccess )
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
        #endregion
    }
}
