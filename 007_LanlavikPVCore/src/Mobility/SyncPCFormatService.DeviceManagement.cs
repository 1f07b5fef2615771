/*
 * Keeps the server-side records of a mobile device's sync runs. It maps sync concepts to a concept
 * name and node, and records the per-device concept rows for a history entry. It deletes history
 * rows and their child rows by lists of history ids, always limited to the current domain. It
 * picks which harvest years a tablet should receive and stores the active one in activity filter
 * settings. It also forwards folder data sent as JSON. Most database methods share one pattern:
 * open a transaction scope, get a local connection from the one passed in, complete the scope only
 * on success, and hand both connections back to DalHelper in a finally block.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Transactions;
using System.Xml.Linq;
using IC.Core;

namespace Lanlavik.PV.Core.Mobility
{
    public partial class SyncPCFormatService : ISyncPCFormatService
    {
        #region Methods

        #region Private Methods
        #region Generic Sync
        /// <summary>
        /// Returns, through two out parameters, the concept name and XML node for a sync concept.
        /// Several child concepts fold onto one parent name and node, so all decision-threshold
        /// value-set concepts share the PictoThreshold name and the PictoThresholdValueSet node.
        /// The decision-threshold picture concept takes its name from DecisionThreshold but still
        /// reads its node from the enum attribute. Any concept not listed uses its own enum name
        /// and its attribute's node. Both out values are assigned on every branch, so callers can
        /// use them without further checks.
        /// </summary>
        private static void GetParticularConceptInfos( SyncPCFormatConcept syncPCFormatConcept,
                                                       out string syncPCFormatConceptName,
                                                       out PCFormatNode pcFormatNode)
        {
            switch ( syncPCFormatConcept )
            {
                // Only the name is overridden here; the node still comes from the attribute, the
                // same as in the default case.
                case SyncPCFormatConcept.ParameterDecisionThresholdPictureEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.DecisionThreshold.ToString();
                    pcFormatNode = SyncPCFormatDescriptionAttribute.GetNodeValue( syncPCFormatConcept );
                    break;

                case SyncPCFormatConcept.ParameterDecisionThresholdValueSetEntityToSync:
                case SyncPCFormatConcept.ParameterDecisionThresholdValueSetPictureEntityToSync:
                case SyncPCFormatConcept.ParameterDecisionThresholdValueSetThresholdValueEntityToSync:
                case SyncPCFormatConcept.ParameterDecisionThresholdValueSetThresholdValueSituationEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.PictoThreshold.ToString();
                    pcFormatNode = PCFormatNode.PictoThresholdValueSet;
                    break;

                // All seven reference-data value concepts, evolution and measure details included,
                // report under the ParameterReferenceData name and the ParameterReferential node.
                case SyncPCFormatConcept.ParameterReferenceDataValueEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueEvolutionParameterEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueEvolutionSettingEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueEvolutionThresholdEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueEvolutionThresholdSituationEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueMeasureSettingEntityToSync:
                case SyncPCFormatConcept.ParameterReferenceDataValueMeasureThresholdEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.ParameterReferenceData.ToString();
                    pcFormatNode = PCFormatNode.ParameterReferential;
                    break;

                case SyncPCFormatConcept.BookmarkMapEntityToSync:
                case SyncPCFormatConcept.BookmarkMapFilterEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.Bookmark.ToString();
                    pcFormatNode = PCFormatNode.Map;
                    break;

                case SyncPCFormatConcept.WeatherDictionaryDetailsEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.WeatherDictionaryDetails.ToString();
                    pcFormatNode = PCFormatNode.WeatherDictionary;
                    break;

                case SyncPCFormatConcept.WeatherRainSettingsEntityToSync:
                    syncPCFormatConceptName = PCFormatNode.Rain.ToString();
                    pcFormatNode = PCFormatNode.RainId;
                    break;

                // An unmapped concept is reported under its own enum name, so adding a concept
                // only needs a case above when it must share a parent name or node.
                default:
                    syncPCFormatConceptName = syncPCFormatConcept.ToString();
                    pcFormatNode = SyncPCFormatDescriptionAttribute.GetNodeValue( syncPCFormatConcept );
                    break;
            }
        }

        #endregion Generic Sync

        #region Device management
        /// <summary>
        ///     Adds the SyncDeviceHistory Specific infos to specific tables.
        ///     /!\ the transaction is in the caller.
        /// </summary>
        /// <param name="syncDeviceHistoryId">The sync device history identifier.</param>
        public BusinessResult AddSyncDeviceSpecific( Guid syncDeviceHistoryId,
                                                             Connect connect )
        {
            ParameterHelper.CheckNullParameter( syncDeviceHistoryId,
                                                "syncDeviceHistoryId" );

            // rs stays null until inside the try; if getting the local connection throws, the
            // exception propagates and nothing is returned.
            BusinessResult rs = null;
            Connect connectLocal = null;
            // The scope option is chosen by DalHelper from the connection passed in; the summary
            // says the transaction belongs to the caller, so a supplied connection is meant to run
            // inside it.
            using ( var scope = TransactionScopeHelper.GetNewTransactionScope( DalHelper.GetTransactionScopeOption( connect ) ) )
            {
                try
                {
                    // Either the caller's connection or a new local one; the finally block passes
                    // both back so DalHelper can decide what to dispose.
                    connectLocal = DalHelper.GetConnectLocal( connect );

                    // Paramètres applicatifs mobile
                    rs = new BusinessResult();
                    // Three concept sets are added in turn: the mobile parameters with no parent
                    // name, then application settings under InstanceParameter, then weather under
                    // ParameterWeather. Each result is merged into rs, and a later call still runs
                    // after an earlier one fails.
                    rs.Merge( AddSyncDevicePCFormatConcept( syncDeviceHistoryId,
                                                                 null,
                                                                 PCFormatNode.Parameter.ToString(),
                                                                 connectLocal ) );

                    // Création du jeu d'enregistrements synchronisés pour l'instance courante
                    rs.Merge( AddSyncDevicePCFormatConcept( syncDeviceHistoryId,
                                                                 PCFormatNode.InstanceParameter.ToString(),
                                                                 PCFormatNode.ApplicationSetting.ToString(),
                                                                 connectLocal ) );

                    // Création du jeu d'enregistrements synchronisés pour l'instance courante
                    rs.Merge( AddSyncDevicePCFormatConcept( syncDeviceHistoryId,
                                                                 PCFormatNode.ParameterWeather.ToString(),
                                                                 PCFormatNode.Weather.ToString(),
                                                                 connectLocal ) );

                    // If any merged call failed, the scope is left incomplete and its disposal
                    // rolls back every insert made in this method.
                    if ( rs.IsSuccess )
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal( connectLocal,
                                                   connect );
                }
            }

            return rs;
        }

        /// <summary>
        ///     Adds the SyncDeviceHistory Specific infos to specific tables.
        /// </summary>
        /// <param name="syncDeviceHistoryId">The sync device history identifier.</param>
        public BusinessResult AddSyncDeviceSpecific( Guid syncDeviceHistoryId ) =>
            this.AddSyncDeviceSpecific( syncDeviceHistoryId,
                                        null );
        #endregion Device management
        /// <summary>
        /// Deletes a history's format-entity rows in repeated batches instead of one statement, and
        /// adjusts the batch size after each pass. The loop stops on the first pass that deletes
        /// nothing, and the session is completed only if rs is still successful.
        /// </summary>
        internal static BusinessResult DeleteSyncDeviceHistoryPCFormatEntity( List<Guid> syncDeviceHistoryIds,
                                                                                      Connect connect )
        {
            // TOP (@Count) caps the rows removed per execution; the domain filter limits the
            // delete to the current domain's rows.
            var sqlRequest = @"
DELETE TOP (@Count)
FROM PV.SyncDeviceHistoryPCFormatEntity
WHERE PV.SyncDeviceHistoryPCFormatEntity.SyncDeviceHistoryId IN (SELECT Id FROM @SyncDeviceHistoryIds)
    AND PV.SyncDeviceHistoryPCFormatEntity.DomainId = @DomainId;";

            // The starting batch is 50 rows; the original comments estimate about 5 s for 50 rows.
            var initDeleteCount = 50;
            var rs = new BusinessResult();
            using ( var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>( connect,
                                                                                                    rs ) )
            using ( var txtCommand = dataAccessSession.CreateSqlCommand( sqlRequest ) )
            {
                while ( true )
                {
                    // The parameters are rebuilt on every pass because @Count changes between
                    // passes; the table and domain parameters are recreated with them.
                    txtCommand.Parameters.Clear();
                    txtCommand.Parameters.Add( SqlQueryService.CreateGuidTableParameter( "@SyncDeviceHistoryIds",
                                                                                         syncDeviceHistoryIds ) );
                    txtCommand.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );
                    txtCommand.Parameters.Add( SqlQueryService.CreateIntParameter( "@Count",
                                                                                   initDeleteCount ) );

                    //Les chiffres sont basés sur la durée estimée pour de supprimer 50 lignes ~5s.
                    //Pour optimiser au mieux le nombre de ligne à supprimer par batch, on calcule en fonction de la durée de la suppression
                    //Le but est de couper la suppression des 5000 tranches en tranches de ~5s
                    //(si on considère que la durée pour supprimer n lignes varie linéairement)
                    var stopWatchDelete = Stopwatch.StartNew();
                    // Only the execution is timed, so the measured rate covers the delete alone.
                    var deletedRowCount = txtCommand.ExecuteNonQuery().CommandResult;
                    stopWatchDelete.Stop();

                    // A pass that removes no rows means nothing matched is left, which ends the
                    // loop.
                    if ( deletedRowCount == 0L )
                    {
                        break;
                    }

                    // The next batch size aims for about 5000 ms, assuming time grows linearly
                    // with rows. Example: 50 rows in 2500 ms gives 50 × 5000 / 2500 = 100 rows
                    // next time; 100 rows in 10000 ms gives 50. Math.Max keeps the count at least
                    // 1, so a very slow pass cannot drop it to 0.
                    initDeleteCount = Math.Max( 1,
                                                (int)( deletedRowCount * 5000d / stopWatchDelete.ElapsedMilliseconds ) );
                }

                // Completing the session depends on rs, which the session was built with and which
                // the SQL exception handler type reports into.
                if ( rs.IsSuccess )
                {
                    dataAccessSession.Complete();
                }
            }

            return rs;
        }

        /// <summary>
        /// Deletes in one statement every format-concept row whose history id is in the list and
        /// whose domain is the current one. A null list is rejected before any connection is
        /// opened.
        /// </summary>
        internal static BusinessResult DeleteSyncDeviceHistoryPCFormatConcept( List<Guid> syncDeviceHistoryIds,
                                                                                       Connect connect )
        {
            ParameterHelper.CheckNullParameter( syncDeviceHistoryIds,
                                                nameof( syncDeviceHistoryIds ) );

            var rs = new BusinessResult();
            Connect connectLocal = null;

            // The SQL text is fixed; the ids travel as a table-valued parameter, so any number of
            // ids uses the same statement.
            var sqlRequest = string.Empty;
            using ( var scope = TransactionScopeHelper.GetNewTransactionScope( DalHelper.GetTransactionScopeOption( connect ) ) )
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal( connect );

                    sqlRequest = $@"  DELETE 
                                FROM PV.SyncDeviceHistoryPCFormatConcept
                                WHERE PV.SyncDeviceHistoryPCFormatConcept.SyncDeviceHistoryId IN (SELECT Id FROM @SyncDeviceHistoryIds)
                                AND PV.SyncDeviceHistoryPCFormatConcept.DomainId = @DomainId;";

                    using ( var dbCommand = connectLocal.CreateSqlCommand( sqlRequest ) )
                    {
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add( SqlQueryService.CreateGuidTableParameter( "@SyncDeviceHistoryIds",
                                                                                            syncDeviceHistoryIds ) );
                        dbCommand.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );

                        dbCommand.ExecuteNonQuery();
                    }

                    // This is reached only when the delete did not throw, so the scope commits on
                    // the normal path.
                    if ( rs.IsSuccess )
                    {
                        scope.Complete();
                    }
                }
                catch ( SqlException sqlException )
                {
                    var handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze( sqlException,
                                     rs );
                    return rs;
                }
                finally
                {

                    DalHelper.DisposeConnectLocal( connectLocal,
                                                   connect );
                }
            }

            return rs;
        }

        /// <summary>
        /// Same shape as the format-concept delete, for the conflicted-entity-id rows of the listed
        /// histories. This method has no null check on the list before building the table
        /// parameter.
        /// </summary>
        internal static BusinessResult DeleteSyncDeviceConflictedEntityIds( List<Guid> syncDeviceHistoryIds,
                                                                                    Connect connect )
        {
            var rs = new BusinessResult();
            Connect connectLocal = null;

            var sqlRequest = string.Empty;
            using ( var scope = TransactionScopeHelper.GetNewTransactionScope( DalHelper.GetTransactionScopeOption( connect ) ) )
            {
                try
                {
                    // The local connection comes from the one passed in, and the finally block
                    // below gives it back through DalHelper, the same as in the sibling deletes.
                    connectLocal = DalHelper.GetConnectLocal( connect );

                    sqlRequest = $@"  DELETE 
                                FROM PV.SyncDeviceConflictedEntityIds
                                WHERE PV.SyncDeviceConflictedEntityIds.SyncDeviceHistoryId IN (SELECT Id FROM @SyncDeviceHistoryIds)
                                AND PV.SyncDeviceConflictedEntityIds.DomainId = @DomainId;";

                    using ( var dbCommand = connectLocal.CreateSqlCommand( sqlRequest ) )
                    {
                        dbCommand.Parameters.Clear();
                        dbCommand.Parameters.Add( SqlQueryService.CreateGuidTableParameter( "@SyncDeviceHistoryIds",
                                                                                            syncDeviceHistoryIds ) );
                        dbCommand.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );

                        dbCommand.ExecuteNonQuery();
                    }

                    if ( rs.IsSuccess )
                    {
                        scope.Complete();
                    }
                }
                catch ( SqlException sqlException )
                {
                    var handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze( sqlException,
                                     rs );
                    return rs;
                }
                finally
                {

                    DalHelper.DisposeConnectLocal( connectLocal,
                                                   connect );
                }
            }

            return rs;
        }

        /// <summary>
        ///     Deletes the sync device.
        /// </summary>
        /// <param name="syncDeviceHistoryIds">The sync device history id.</param>
        /// <param name="connect">The connect.</param>
        internal static BusinessResult DeleteSyncDeviceHistory( List<Guid> syncDeviceHistoryIds,
                                                                        Connect connect )
        {
            // Deletes the history rows themselves. Here the list is matched on the history Id
            // column, not on a SyncDeviceHistoryId foreign column as in the child-table deletes.
            ParameterHelper.CheckNullParameter( syncDeviceHistoryIds,
                                                 nameof( syncDeviceHistoryIds ) );

            var rs = new BusinessResult();
            Connect connectLocal = null;

            var sqlRequest = string.Empty;
            using ( var scope = TransactionScopeHelper.GetNewTransactionScope( DalHelper.GetTransactionScopeOption( connect ) ) )
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal( connect );

                    sqlRequest = $@"  DELETE 
                                FROM PV.SyncDeviceHistory
                                WHERE PV.SyncDeviceHistory.Id IN (SELECT Id FROM @SyncDeviceHistoryIds)
                                AND PV.SyncDeviceHistory.DomainId = @DomainId;";

                    // A fresh command has no parameters, so unlike the sibling methods this one
                    // adds them without clearing first.
                    using ( var dbCommand = connectLocal.CreateSqlCommand( sqlRequest ) )
                    {
                        dbCommand.Parameters.Add( SqlQueryService.CreateGuidTableParameter( "@SyncDeviceHistoryIds",
                                                                                            syncDeviceHistoryIds ) );
                        dbCommand.Parameters.Add( SqlQueryService.CreateDomainIdParameter() );

                        dbCommand.ExecuteNonQuery();
                    }

                    if ( rs.IsSuccess )
                    {
                        scope.Complete();
                    }
                }
                catch ( SqlException sqlException )
                {
                    var handler = new SqlDataExceptionHandler<object>();
                    handler.Analyze( sqlException,
                                     rs );
                    return rs;
                }
                finally
                {

                    DalHelper.DisposeConnectLocal( connectLocal,
                                                   connect );
                }
            }

            return rs;
        }
        #endregion Private Methods

        #region Public Methods
        #region HarvestYears

        /// <summary>
        /// Reads the harvest years the tablet sent in this history's ToSync data and takes the one
        /// flagged Current. It then aligns the activity-level default filter with that year, or
        /// with the server's year when the tablet's year is unknown, and saves the settings.
        /// Finally it computes the years to send. The returned dictionary maps harvest-year id to
        /// true for the current year and false for a neighbour. needToRefreshDatas reports whether
        /// that set differs from the set the tablet already has.
        /// </summary>
        public BusinessResult<Dictionary<Guid, bool>> GetAndSaveMobileHarvestYearIds( Guid syncDeviceHistoryId,
                                                                                      int syncDomainId,
                                                                                      DeviceSyncFilter deviceSyncFilter,
                                                                                      out bool needToRefreshDatas )
        {
            // Set first so that every early return leaves it false.
            needToRefreshDatas = false;
            var rs = new BusinessResult<Dictionary<Guid, bool>>
            {
                Value = new Dictionary<Guid, bool>()
            };

            var syncPCFormatRule = new SyncPCFormatRule();
            var harvestYearsPath = syncPCFormatRule.GetNodePath( PCFormatNode.HarvestYearId,
                                                                 true );

            // The conditions tie the XML query to this history id, the ToSync direction and the
            // HarvestYearId node.
            var conditions = SyncPCFormatRule.GetQueryConditions( syncDeviceHistoryId,
                                                                   SyncMobilityDirection.ToSync,
                                                                   PCFormatNode.HarvestYearId );
            //Récupération des campagnes de la tablette dans les données de synchro
            var harvestYearSyncNodes = XmlDalService.GetXmlNodes( "HarvestYear",
                                                                    harvestYearsPath,
                                                                    SyncPCFormatRule.GetSyncDeviceHistoryTable( SyncMobilityDirection.ToSync ),
                                                                    syncPCFormatRule.GetSyncDeviceHistoryColumn( SyncMobilityDirection.ToSync ),
                                                                   conditions,
                                                                   null,
                                                                   rs );

            XElement currentHarvestYearNode = null;
            var harvestYearIdsSynced = new List<Guid>();
            // Each node must carry Id and Current attributes; XElement.Attribute returns null when
            // one is missing, so reading Value would throw. If several nodes are marked Current,
            // the last one wins.
            foreach ( var harvestYearNode in harvestYearSyncNodes )
            {
                harvestYearIdsSynced.Add( new Guid( harvestYearNode.Attribute( "Id" ).Value ) );
                if ( Convert.ToBoolean( harvestYearNode.Attribute( "Current" ).Value,
                                        CultureInfo.InvariantCulture ) )
                {
                    currentHarvestYearNode = harvestYearNode;
                }
            }

            // With no current year on the tablet, the empty dictionary is returned,
            // needToRefreshDatas stays false and no settings are saved.
            if ( currentHarvestYearNode == null )
            {
                return rs;
            }

            // The current third id is used only when saving the settings below.
            var thirdId = PVContextService.GetCurrentThird( null, rs );
            var currentMobileHarvestYearId = new Guid( currentHarvestYearNode.Attribute( "Id" ).Value );

            var defaultFilterSettings = (DefaultFilterSettings)new DefaultFilterSettingsDalService().
                LoadSettings( PVContextLevel.Activity,
                              out var rsService );
            // Each service result is merged and checked before the next step, so a failure stops
            // the method before anything is saved.
            rs.Merge( rsService );

            if ( !rs.IsSuccess )
            {
                return rs;
            }

            var harvestYears = new InputHarvestYearService().LoadHarvestYears( defaultFilterSettings,
                                                                               out rsService );
            rs.Merge( rsService );

            if ( !rs.IsSuccess )
            {
                return rs;
            }

            //gérer la campagne active
            if ( harvestYears.Exists( item => item.Id == currentMobileHarvestYearId ) )
            {
                defaultFilterSettings.HarvestYearId = currentMobileHarvestYearId;
            }
            else
            {
                currentMobileHarvestYearId = defaultFilterSettings.HarvestYearId;
            }

            //mettre à jour les paramètres
            new DefaultFilterSettingsDalService().SaveDataBaseSettings( PVContextLevel.Activity,
                                                                        thirdId,
                                                                        syncDomainId,
                                                                        defaultFilterSettings,
                                                                        null,
                                                                        out rsService );
            rs.Merge( rsService );

            if ( !rs.IsSuccess )
            {
                return rs;
            }

            // An id the server does not know, including an empty default, makes the calculation
            // return an empty dictionary.
            rs.Value = CalculateHarvestYearsToSync( harvestYears,
                                                    currentMobileHarvestYearId,
                                                    deviceSyncFilter );

            // True when the two id sets differ in either direction. Example: the tablet has {A, B}
            // and the computed set is {B, C}, so the union has 3 items, which differs from 2 and
            // gives true. {A, B} against {A, B} gives 2, 2 and 2, so false.
            needToRefreshDatas = harvestYearIdsSynced.Union( rs.Value.Keys ).Count() != harvestYearIdsSynced.Count ||
                                 harvestYearIdsSynced.Union( rs.Value.Keys ).Count() != rs.Value.Keys.Count;

            return rs;
        }

        /// <summary>
        ///     Calcule la liste des campagnes à synchroniser.
        ///     Si le filtre de synchro est à "toutes", retourner la CA - 1 et la CA + 1
        /// </summary>
        /// <param name="harvestYears">collection des campagnes actives côté serveur.</param>
        /// <param name="currentHarvestYearId">identifiant de la campagne courante demandée par la tablette.</param>
        private static Dictionary<Guid, bool> CalculateHarvestYearsToSync( HarvestYearCollection harvestYears,
                                                                           Guid currentHarvestYearId,
                                                                           DeviceSyncFilter deviceSyncFilter )
        {
            // Starts empty; an unknown current id returns it unchanged, so nothing is synced.
            var harvestYearsToSync = new Dictionary<Guid, bool>();
            var currentHarvestYear = harvestYears.FirstOrDefault( item => item.Id == currentHarvestYearId );

            if ( currentHarvestYear == null || EnumerableHelper.IsNullOrEmpty( harvestYears ) )
            {
                return harvestYearsToSync;
            }

            // Each filter flag counts as set only when it equals 1; any other value skips that
            // year.
            if ( deviceSyncFilter.IsSyncCurrentHarvestYear == 1 )
            {
                harvestYearsToSync.Add( currentHarvestYearId,
                                        true );
            }

            if ( deviceSyncFilter.IsSyncPreviousHarvestYear == 1 )
            {
                // on prend l'ancienne campagne visible pour toutes les structures
                Guid? previousHarvestYearId = harvestYears.Where( item => item.YearId < currentHarvestYear.YearId && item.IsVisible == 1 ).
                                                         OrderByDescending( item => item.YearId ).
                                                         Select( item => item.Id ).
                                                         FirstOrDefault();

                if ( !GuidHelper.IsNullOrEmpty( previousHarvestYearId ) )
                {
                    // Neighbours are stored with false so the caller can tell them from the
                    // current year, which is stored with true.
                    harvestYearsToSync.Add( previousHarvestYearId.Value,
                                            false );
                }
            }

            if ( deviceSyncFilter.IsSyncNextHarvestYear == 1 )
            {
                // on prend la prochaine campagne visible pour toutes les structures
                Guid? nextHarvestYearId = harvestYears.Where( item => item.YearId > currentHarvestYear.YearId && item.IsVisible == 1 ).
                                                     OrderBy( item => item.YearId ).
                                                     Select( item => item.Id ).
                                                     FirstOrDefault();

                if ( !GuidHelper.IsNullOrEmpty( nextHarvestYearId ) )
                {
                    harvestYearsToSync.Add( nextHarvestYearId.Value,
                                            false );
                }
            }

            return harvestYearsToSync;
        }
        #endregion HarvestYears

        #region Integration
        /// <summary>
        /// Deserializes the JSON into a folder exchange object and returns the string produced by
        /// running SendFolderToDataServer on it. rs carries only that value; exceptions from
        /// deserializing or running propagate.
        /// </summary>
        public BusinessResult<string> SendFolderDataToServer( string json )
        {
            var rs = new BusinessResult<string>();

            var jsonFolderDataExchange = JSONHelper.Deserialize<JsonFolderDataExchange>( json );

            rs.Value = new SendFolderToDataServer().Run( jsonFolderDataExchange );

            return rs;
        }

        /// <summary>
        /// Treats two supplies as equal when both Id and SyncStatus match, whatever their other
        /// fields. Two null references are equal, and a null is never equal to a non-null.
        /// </summary>
        private sealed class JsonSupplyComparer : IEqualityComparer<JsonSupply>
        {
            public bool Equals( JsonSupply x,
                                JsonSupply y )
            {
                if ( ReferenceEquals( x,
                                      y ) )
                {
                    return true;
                }

                if ( ReferenceEquals( x,
                                      null ) || ReferenceEquals( y,
                                                                 null ) )
                {
                    return false;
                }

                return x.Id == y.Id && x.SyncStatus == y.SyncStatus;
            }

            public int GetHashCode( JsonSupply obj )
            {
                if ( ReferenceEquals( obj,
                                      null ) )
                {
                    return 0;
                }

                // A null Id or SyncStatus hashes as 0. The XOR of the two hashes is the same for
                // any two supplies that Equals treats as equal, which is the rule hash-based
                // collections depend on.
                var xHashCode = obj.Id == null ? 0 : obj.Id.GetHashCode();
                var yHashCode = obj.SyncStatus == null ? 0 : obj.SyncStatus.GetHashCode();

                return xHashCode ^ yHashCode;
            }
        }
        #endregion Integration

        #endregion Public Methods
        #endregion Methods
    }
}
