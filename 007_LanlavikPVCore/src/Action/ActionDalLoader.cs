/*
 * Loads farm action records from the PV.Action table through a single query builder, then enriches
 * them with related data through separate loader objects. The caller sets Connect, BR, Filter,
 * InfoLevels and the other properties, then calls Load (or LoadSync for synchronisation). Load
 * turns the filter into query parameters and reads each row into an Action appended to Result. To
 * attach related data, the caller fills Actions with those records keyed by id and calls the
 * matching plugin-loading methods; each one refreshes Result from that dictionary.
 * LoadIdsWithDependency reuses the same filter-to-parameter mapping to return, for each action,
 * the set of plots it touches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using MergeFarmGroup = Lanlavik.PV.Common.Third.MergeFarmGroup;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Action.Cuaderno;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Holds its configuration in public settable properties and one query builder, so one instance
    /// is set up and then driven through its load methods.
    /// </summary>
    public class ActionDalLoader
    {
        #region Fields / Properties

        /// <summary>
        /// One builder instance shared by every query-building method here; the parameter copy that
        /// follows each build reads from it, so a build must come before CopyParams.
        /// </summary>
        private readonly ActionLoadQueryBuilder _qb;

        /// <summary>
        /// Connection passed to every data session and to each plugin loader this class creates.
        /// </summary>
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// Shared result object: threshold checks are merged into it, and every load commits its
        /// session only while it reports success.
        /// </summary>
        public BusinessResult BR { get; set; }
        /// <summary>
        /// Read throughout query building, and also modified there: missing statuses and dates are
        /// filled in, and closed actions may be removed from the status flags.
        /// </summary>
        public ActionFilter Filter { get; set; }

        /// <summary>
        /// When the Description flag is set, the description columns are selected and mapped;
        /// otherwise only Id is queried and read.
        /// </summary>
        public ActionInfoLevels InfoLevels { get; set; }
        /// <summary>
        /// ActionInReferential switches query building from IdsToLoad to the harvest year and farm
        /// groups of the default filter settings.
        /// </summary>
        public LoadingLevel LoadingLevel { get; set; }
        /// <summary>
        /// Without this right, closed actions are dropped from the status filter at individual-farm
        /// merge level.
        /// </summary>
        public bool HasFertiActionsRight { get; set; }

        /// <summary>
        /// Used only when LoadingLevel is not ActionInReferential.
        /// </summary>
        public List<Guid> IdsToLoad { get; set; }

        /// <summary>
        /// Unit passed to the reference-unit conversion of the drench volume in Read and ReadSync.
        /// </summary>
        public Guid DrenchVolumeUnitId { get; set; }

        /// <summary>
        /// Passed to CompleteQuery on every query and to SaveLastEntityId after a sync load.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>
        /// Conversion table shared with the drench-volume conversion and handed to the weather,
        /// harvest and supply loaders.
        /// </summary>
        public Dictionary<Guid, decimal> UnitConversions { get; set; }

        public int LanlavikDomainId { get; set; }

        /// <summary>
        /// Load and LoadSync append to this list; each plugin method replaces it with the values of
        /// Actions.
        /// </summary>
        public List<Common.Action.Action> Result { get; set; }

        #endregion

        #region Plugins

        /// <summary>
        /// Must be filled by the caller before any plugin method runs, since each passes it to its
        /// loader and rebuilds Result from it.
        /// </summary>
        public Dictionary<Guid, Common.Action.Action> Actions { get; set; }
        public ActionThirdDalLoader ActionThirdLoader { get; set; }
        public ActionPlotDalLoader ActionPlotLoader { get; set; }
        public ActionEquipmentDalLoader ActionEquipmentLoader { get; set; }
        public ActionSupplyDalLoader ActionSupplyLoader { get; set; }
        public ActionWeatherDalLoader ActionWeatherLoader { get; set; }
        public ActionHarvestDalLoader ActionHarvestLoader { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a loader with no connection and a fresh result, so Connect must be set before any
        /// load.
        /// </summary>
        public ActionDalLoader () : this(null, new BusinessResult())
        {
        }

        public ActionDalLoader (ConnectBase connect, BusinessResult br)
        {
            // Plugin loaders start as null; each plugin method creates its own on first use and
            // reuses it afterwards.
            _qb = new ActionLoadQueryBuilder();

            Connect = connect;
            BR = br;
            Result = new List<Common.Action.Action>();
            ActionThirdLoader = null;
            ActionPlotLoader = null;
            ActionEquipmentLoader = null;
            ActionSupplyLoader = null;
            ActionWeatherLoader = null;
        }

        #endregion

        #region Plugins loading

        /// <summary>
        /// Lazily creates the third-party loader, lets it enrich the dictionary in place, then
        /// rebuilds Result from the dictionary values.
        /// </summary>
        public void ActionThirdLoad ()
        {
            if (ActionThirdLoader == null)
            {
                ActionThirdLoader = new ActionThirdDalLoader(Connect, BR);
            }
            ActionThirdLoader.Load(Actions);
            // Result becomes the dictionary values, so it reflects whatever the plugin changed in
            // Actions, not the list built by Load.
            Result = Actions.Values.ToList();
        }

        public void ActionWeatherLoad ()
        {
            if (ActionWeatherLoader == null)
            {
                ActionWeatherLoader = new ActionWeatherDalLoader(Connect, BR);
            }
            // Reassigned on every call, so a changed conversion table reaches an already-created
            // loader.
            ActionWeatherLoader.UnitConversions = UnitConversions;
            ActionWeatherLoader.Load(Actions);
            Result = Actions.Values.ToList();
        }

        /// <summary>
        /// Loads harvest data into the actions, then harvest finality for every harvest of every
        /// non-null action.
        /// </summary>
        public void ActionHarvestLoad ()
        {
            if (ActionHarvestLoader == null)
            {
                ActionHarvestLoader = new ActionHarvestDalLoader(Connect, BR);
            }
            ActionHarvestLoader.Filter = Filter;
            ActionHarvestLoader.UnitConversions = UnitConversions;
            ActionHarvestLoader.Load(Actions);

            //Chargement de la finalité de récolte
            ActionHarvestFinalityDal actionHarvestFinalityDal = new ActionHarvestFinalityDal(Connect, BR);
            // Null dictionary entries are skipped so SelectMany only reads harvest lists of loaded
            // actions.
            actionHarvestFinalityDal.Load(Actions.Values.Where(item => item != null).SelectMany(item => item.ActionHarvests));
            Result = Actions.Values.ToList();
        }

        /// <summary>
        /// The plot unit is handed to the plot loader on every call, together with the current
        /// filter.
        /// </summary>
        public void ActionPlotLoad (Common.List.Unit.Unit plotUnit)
        {
            if (ActionPlotLoader == null)
            {
                ActionPlotLoader = new ActionPlotDalLoader(Connect, BR);
            }
            ActionPlotLoader.Filter = Filter;
            ActionPlotLoader.PlotUnit = plotUnit;
            ActionPlotLoader.Load(Actions);
            Result = Actions.Values.ToList();
        }

        public void ActionEquipmentLoad ()
        {
            if (ActionEquipmentLoader == null)
            {
                ActionEquipmentLoader = new ActionEquipmentDalLoader(Connect, BR);
            }
            ActionEquipmentLoader.Load(Actions);
            Result = Actions.Values.ToList();
        }
        #endregion

        #region Load

        /// <summary>
        /// Runs the filtered query and appends one Action per row to Result; nothing is read if the
        /// threshold check fails.
        /// </summary>
        public void Load ()
        {
            // The session is committed through Complete only when BR still reports success at the
            // end.
            using (DataAccessSession<SqlDataExceptionHandlerAction> cns = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                // Building the query also fills the builder parameters that are copied just below.
                string query = BuildQuery();
                using (DataAccessCommand command = cns.CreateSqlCommand(query))
                {
                    _qb.CopyParams(command.Parameters);
                    command.CompleteQuery("PV.Action", "Id", Threshold, Filter);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // The threshold check result is merged into BR before any row is read, so
                        // a failed check leaves Result unchanged.
                        BR.Merge(ThresholdService.CheckThreshold(reader, Filter));

                        if (BR.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                Result.Add(Read(reader));
                            }
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    cns.Complete();
                }
            }
        }

        /// <summary>
        /// Same flow as Load but with the sync query and ReadSync, then records the last loaded
        /// entity id.
        /// </summary>
        public void LoadSync ()
        {
            using (DataAccessSession<SqlDataExceptionHandlerAction> cns = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                string query = BuildQuerySync();
                using (DataAccessCommand command = cns.CreateSqlCommand(query))
                {
                    _qb.CopyParams(command.Parameters);
                    command.CompleteQuery("PV.Action", "Id", Threshold, Filter);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        BR.Merge(ThresholdService.CheckThreshold(reader, Filter));

                        if (BR.IsSuccess)
                        {
                            while (reader.Read())
                            {
                                Result.Add(ReadSync(reader));
                            }
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    cns.Complete();
                }
            }

            // Runs after the session is disposed, on whatever Result holds, including rows
            // appended by earlier loads.
            SyncSqlQueryService.SaveLastEntityId(Result, item => item.Id, Threshold);
        }

        /// <summary>
        /// Order matters: parameters and fields must be set on the builder before Build produces
        /// Query.
        /// </summary>
        private string BuildQuery ()
        {
            SetQueryBuilderParameters();
            SetQueriedFields();
            _qb.Build();
            
            return _qb.Query;
        }

        /// <summary>
        /// Maps each filter criterion onto the builder; null or empty criteria are passed through
        /// as they are, except SourceIds and OperationIds, which stay unset when empty.
        /// </summary>
        private void SetQueryBuilderParameters ()
        {
            _qb.KeywordsPrefix = "@";
            _qb.LoadOnlyVisibleActions = Filter.LoadOnlyVisibleActions;
            _qb.LanlavikDomainId = LanlavikDomainId;
            SetQBMaxRecord();
            // Outside the referential level the query targets explicit ids; at that level it
            // targets the default harvest year (when set) and farm groups instead.
            if (LoadingLevel != LoadingLevel.ActionInReferential)
            {
                _qb.IdsToLoad = IdsToLoad;
            }
            else if (Filter.DefaultFilterSettings != null)
            {
                if (!Filter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                {
                    _qb.HarvestYearIds = new List<Guid>() { Filter.DefaultFilterSettings.HarvestYearId };
                }
                _qb.FarmGroupIds = Filter.DefaultFilterSettings.FarmGroupIds;
            }
            _qb.LoadOnlyVisibleActions = Filter.LoadOnlyVisibleActions;

            if (Filter.ActionFilterSettings != null)
            {
                SetFilterDates();

                // Only the two period kinds copy dates, so a LastActions filter is limited by
                // count and order, not by dates.
                if ((Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.WithPeriodForTheLast)
                    || (Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.WithPeriod))
                {
                    _qb.StartingDate = Filter.ActionFilterSettings.StartingFilterDate;
                    _qb.EndingDate = Filter.ActionFilterSettings.EndingFilterDate;
                }
                // An empty status set means all three statuses, so the query is never run with no
                // status at all.
                if (Filter.ActionFilterSettings.ActionStatuses == ActionStatuses.None)
                {
                    Filter.ActionFilterSettings.ActionStatuses = ActionStatuses.ActiveActions | ActionStatuses.UnclosedAdvisedActions | ActionStatuses.ClosedActions;
                }

                // Runs after the defaulting above, so it can still remove the closed status from
                // the default. Example: None becomes Active, UnclosedAdvised and Closed; at
                // individual-farm level without the right it ends as Active and UnclosedAdvised.
                SetActionStatuses();

                // The check is repeated because SetActionStatuses can clear the only flag set; for
                // example a filter of closed actions alone becomes None and no status ids are
                // sent.
                if (Filter.ActionFilterSettings.ActionStatuses != ActionStatuses.None)
                {
                    // Each selected flag becomes its data value parsed as an invariant-culture
                    // integer, giving the status ids matched in SQL.
                    _qb.ActionStatusIds = Filter.ActionFilterSettings.ActionStatuses.GetAllSelectedItems<ActionStatuses>().Select(item => int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture)).ToList();
                }
            }
            _qb.PlotIds = Filter.PlotIds;
            // Only a non-empty list is copied; otherwise the builder keeps its previous
            // OperationIds.
            if (Filter.OperationIds != null && Filter.OperationIds.Count > 0)
            {
                _qb.OperationIds = Filter.OperationIds;
            }

            _qb.CropIds = Filter.CropIds;
            _qb.GrowthStageIds = Filter.GrowthStageIds;
            _qb.HarvestIds = Filter.HarvestIds;
            _qb.SupplyIds = Filter.SupplyIds;
            _qb.ThirdIds = Filter.ThirdIds;
            _qb.EquipmentIds = Filter.EquipmentIds;
            _qb.OnlyExistingUnclosedAdvisedLoaded = Filter.OnlyExistingUnClosedAdvisedLoaded;

            SetQBSupplyCategoryIds();
            SetQBOperationKindIds();
            SetQBSourceIds();

            // Farm ids are applied only at individual-farm merge level; other merge levels filter
            // by farm group only.
            if (Filter.DefaultFilterSettings != null && Filter.MergeLevel == MergeFarmGroup.MergeLevel.IndividualFarm)
            {
                _qb.FarmIds = Filter.DefaultFilterSettings.FarmIds;
            }


            SetQBSortingFields();
        }

        /// <summary>
        /// Paired with SetQBMaxRecord: sorting by descending start date makes the capped count
        /// return the most recent actions, e.g. LastActions = 10 gives the ten latest.
        /// </summary>
        private void SetQBSortingFields ()
        {
            if (Filter.ActionFilterSettings != null && Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.LastActions)
            {
                if (Filter.ActionFilterSettings.LastActions.HasValue)
                {
                    _qb.SortingFields.Set("PV.Action.StartingDate DESC");
                }
            }
        }

        /// <summary>
        /// An empty list is turned into null so no source filter is applied; otherwise each source
        /// value is cast to its integer id.
        /// </summary>
        private void SetQBSourceIds ()
        {
            if (Filter.SourceIds == null || Filter.SourceIds.Count == 0)
            {
                _qb.SourceIds = null;
            }
            else
            {
                _qb.SourceIds = Filter.SourceIds.ConvertAll(value => (int)value);
            }
        }

        /// <summary>
        /// No operation-kind filter is set when no kind flag is selected.
        /// </summary>
        private void SetQBOperationKindIds ()
        {
            if (Filter.OperationKinds != OperationKinds.None)
            {
                _qb.OperationKindIds = Filter.OperationKinds.GetAllSelectedItems<OperationKinds>().Select(item => int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture)).ToList();
            }
        }

        /// <summary>
        /// A zero flag value means no category is selected, so no category ids are sent.
        /// </summary>
        private void SetQBSupplyCategoryIds ()
        {
            if (Filter.SupplyCategories != 0)
            {
                _qb.SupplyCategoryIds = Filter.SupplyCategories.GetAllSelectedItems<SupplyCategories>().Select(item => int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture)).ToList();
            }
        }

        /// <summary>
        /// Caps the row count only for the LastActions period kind with a count given.
        /// </summary>
        private void SetQBMaxRecord ()
        {
            if (Filter.ActionFilterSettings != null && Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.LastActions)
            {
                if (Filter.ActionFilterSettings.LastActions.HasValue)
                {
                    _qb.MaxRecord = Filter.ActionFilterSettings.LastActions.Value;
                }
            }
        }

        /// <summary>
        /// Builds the sync query from the sync filter only; none of the plot, crop, supply or other
        /// criteria used by BuildQuery are applied.
        /// </summary>
        private string BuildQuerySync ()
        {
            _qb.KeywordsPrefix = "@";
            _qb.LoadOnlyVisibleActions = Filter.LoadOnlyVisibleActions;
            _qb.LanlavikDomainId = LanlavikDomainId;

            if (Filter.ActionFilterSettings != null && Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.LastActions)
            {
                if (Filter.ActionFilterSettings.LastActions.HasValue)
                {
                    _qb.MaxRecord = Filter.ActionFilterSettings.LastActions.Value;
                }
            }

            _qb.IdsToLoad = Filter.SyncFilter.IdsToLoad;
            // Unlike BuildQuery, no status defaulting is done here, so the sync filter statuses
            // are used as given.
            _qb.ActionStatusIds = Filter.SyncFilter.ActionStatuses.GetAllSelectedItems<ActionStatuses>().Select(item => int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture)).ToList();
            _qb.FarmGroupIds = Filter.SyncFilter.FarmGroupIds;
            _qb.HarvestYearIds = Filter.SyncFilter.HarvestYearIds;

            SetQueriedFieldsSync();
            _qb.Build();
            
            return _qb.Query;
        }

        private void SetQueriedFields ()
        {
            SetQueriedFields(_qb);
        }

        /// <summary>
        /// Public so another builder can request the same field list; the list must stay in step
        /// with the columns Read maps.
        /// </summary>
        public void SetQueriedFields(ActionLoadQueryBuilder qb)
        {
            // Id is always selected because Read always maps it, whatever the info level.
            qb.Fields.Set("PV.Action.Id");
            // These columns are exactly the ones Read maps under the same flag, so adding a column
            // here needs the matching read and the reverse.
            if (InfoLevels.HasFlag(ActionInfoLevels.Description))
            {
                qb.Fields.Add(
                    "PV.Action.ActionStatusId",
                    "PV.Action.HarvestYearId",
                    "PV.Action.OperationId",
                    "PV.Action.ActionOrder",
                    "PV.Action.StartingDate",
                    "PV.Action.EndingDate",
                    "PV.Action.Duration",
                    "PV.Action.MotivationId",
                    "PV.Action.EfficiencyId",
                    "PV.Action.MotivationComment",
                    "PV_System.OperationKind.SupportKindId",
                    "PV.Action.FarmGroupId",
                    "PV.Action.DrenchVolume",
                    "PV.Action.BurryingModeId",
                    "PV.Action.BurryingDelayId",
                    "PV.Action.Comment",
                    "PV.Action.IsVisible",
                    "PV.Action.AdviceId",
                    "PV.Action.StartTime",
                    "PV.Action.FinishTime",
                    "PV.Action.IsBellatroPreco",
                    "PV.Action.AgronomistThirdId",
                    "PV.Action.AgronomicJustification",
                    "PV.ActionSource.SourceId",
                    "PV.Action.LastModificationUTCDate",
                    "PV.Action.ActionOriginId",
                    "PV.Action.LastUserModificationUTCDate",
                    "PV.Action.LastUserModificationUserId",
                    "PV.Action.IsDiagPhytoExcluded",
                    "PV.Action.DiagPhytoExcludedDate",
                    "PV.Action.DiagPhytoExcludedUserId"
                    );
            }
        }

        /// <summary>
        /// Same field list as SetQueriedFields, with one extra condition that ReadSync repeats.
        /// </summary>
        private void SetQueriedFieldsSync ()
        {
            _qb.Fields.Set("PV.Action.Id");

            // For a delete sync only Id is selected, and ReadSync then maps only Id as well.
            if (InfoLevels.HasFlag(ActionInfoLevels.Description) && SyncSqlQueryService.GetSyncAction() != SyncAction.Delete)
            {
                _qb.Fields.Add(
                    "PV.Action.ActionStatusId",
                    "PV.Action.HarvestYearId",
                    "PV.Action.OperationId",
                    "PV.Action.ActionOrder",
                    "PV.Action.StartingDate",
                    "PV.Action.EndingDate",
                    "PV.Action.Duration",
                    "PV.Action.MotivationId",
                    "PV.Action.EfficiencyId",
                    "PV.Action.MotivationComment",
                    "PV_System.OperationKind.SupportKindId",
                    "PV.Action.FarmGroupId",
                    "PV.Action.DrenchVolume",
                    "PV.Action.BurryingModeId",
                    "PV.Action.BurryingDelayId",
                    "PV.Action.Comment",
                    "PV.Action.IsVisible",
                    "PV.Action.AdviceId",
                    "PV.Action.StartTime",
                    "PV.Action.FinishTime",
                    "PV.Action.IsBellatroPreco",
                    "PV.Action.AgronomistThirdId",
                    "PV.Action.AgronomicJustification",
                    "PV.ActionSource.SourceId",
                    "PV.Action.LastModificationUTCDate",
                    "PV.Action.ActionOriginId",
                    "PV.Action.LastUserModificationUTCDate",
                    "PV.Action.LastUserModificationUserId",
                    "PV.Action.IsDiagPhytoExcluded",
                    "PV.Action.DiagPhytoExcludedDate",
                    "PV.Action.DiagPhytoExcludedUserId");
            }
        }

        /// <summary>
        /// Modifies Filter itself, so the removal is still visible to the caller after the query is
        /// built.
        /// </summary>
        private void SetActionStatuses ()
        {
            if (Filter.MergeLevel == MergeFarmGroup.MergeLevel.IndividualFarm &&
                Filter.ActionFilterSettings.ActionStatuses.HasFlag(ActionStatuses.ClosedActions) &&
                !HasFertiActionsRight)
            {
                Filter.ActionFilterSettings.ActionStatuses &= ~ActionStatuses.ClosedActions;
            }
        }

        /// <summary>
        /// Turns a "last N days" period into concrete dates ending now; with no or zero day count
        /// both dates are cleared.
        /// </summary>
        private void SetFilterDates ()
        {
            if (Filter.ActionFilterSettings.ActionPeriodKinds == ActionPeriodKinds.WithPeriodForTheLast)
            {
                // Example: ForNumberDays = 30 gives a start 30 days before now and an end of now.
                if ((Filter.ActionFilterSettings.ForNumberDays.HasValue) && (Filter.ActionFilterSettings.ForNumberDays != 0))
                {
                    Filter.ActionFilterSettings.EndingFilterDate = DateTime.Now;
                    Filter.ActionFilterSettings.StartingFilterDate = DateTime.Now.AddDays(-Filter.ActionFilterSettings.ForNumberDays.Value);
                    // A very large day count could push the start earlier than the floor built on
                    // the next line, so the start is clamped to it.
                    if (Filter.ActionFilterSettings.StartingFilterDate < new DateTime(1753, 1, 2))
                    {
                        Filter.ActionFilterSettings.StartingFilterDate = new DateTime(1753, 1, 2);
                    }
                }
                else
                {
                    Filter.ActionFilterSettings.StartingFilterDate = null;
                    Filter.ActionFilterSettings.EndingFilterDate = null;
                }
            }
        }

        /// <summary>
        /// Maps the current row to an Action; the description is built only when the Description
        /// flag matches the columns selected by SetQueriedFields.
        /// </summary>
        public Common.Action.Action Read (DataAccessReaderResult reader)
        {
            Common.Action.Action result = new Common.Action.Action();
            result.Id = reader.GetEntityId<Guid>("Id");
            if (InfoLevels.HasFlag(ActionInfoLevels.Description))
            {
                result.ActionDescription = new ActionDescription();

                result.ActionDescription.ActionStatusId = reader.GetInt32FromDataReader("ActionStatusId");
                result.ActionDescription.MotivationId = reader.GetNullableGuidFromDataReader("MotivationId");
                result.ActionDescription.HarvestYearId = reader.GetGuidFromDataReader("HarvestYearId");
                result.ActionDescription.OperationId = reader.GetGuidFromDataReader("OperationId");
                result.ActionDescription.ActionOrder = reader.GetInt32FromDataReader("ActionOrder");
                result.ActionDescription.StartingDate = reader.GetDateFromDataReader("StartingDate", DateTimeKind.Unspecified);
                result.ActionDescription.EndingDate = reader.GetNullableDateFromDataReader("EndingDate", DateTimeKind.Unspecified);
                result.ActionDescription.Duration = reader.GetInt32FromDataReader("Duration");
                result.ActionDescription.MotivationComment = reader.GetStringFromDataReader("MotivationComment");
                result.ActionDescription.SupportKindId = reader.GetInt32FromDataReader("SupportKindId");
                result.ActionDescription.FarmGroupId = reader.GetGuidFromDataReader("FarmGroupId");
                result.ActionDescription.DrenchVolume = reader.GetDecimalFromDataReader("DrenchVolume");
                result.ActionDescription.Comment = reader.GetStringFromDataReader("Comment");
                result.ActionDescription.IsVisible = reader.GetNullableSmallIntFromDataReader("IsVisible");
                result.ActionDescription.AdviceId = reader.GetNullableGuidFromDataReader("AdviceId");
                result.ActionDescription.StartTime = reader.GetNullableIntFromDataReader("StartTime");
                result.ActionDescription.FinishTime = reader.GetNullableIntFromDataReader("FinishTime");
                result.ActionDescription.EfficiencyId = reader.GetNullableIntFromDataReader("EfficiencyId");
                // The boolean column is stored as 1 or 0 in a short field.
                result.ActionDescription.IsBellatroPreco = (short)(reader.GetBoolFromDataReader("IsBellatroPreco") ? 1 : 0);
                result.ActionDescription.AgronomistThirdId = reader.GetNullableGuidFromDataReader("AgronomistThirdId");
                result.ActionDescription.AgronomicJustification = reader.GetStringFromDataReader("AgronomicJustification");
                result.ActionDescription.SourceId = reader.GetNullableSmallIntFromDataReader("SourceId");

                // A stored -1 drench volume is read as 0 without conversion.
                if (result.ActionDescription.DrenchVolume == -1)
                {
                    result.ActionDescription.DrenchVolume = 0;
                }
                else
                {
                    decimal? drenchVolume;
                    // In reference-unit mode the stored value is converted into the drench volume
                    // unit; in any other mode it is kept as stored.
                    if (Filter.UnitConversionMode == UnitConversionMode.ReferenceUnit)
                    {
                        drenchVolume = CommonUnitRuleDalService.ConvertFromReferenceUnit(DrenchVolumeUnitId, result.ActionDescription.DrenchVolume, UnitConversions);
                    }
                    else
                    {
                        drenchVolume = result.ActionDescription.DrenchVolume;
                    }

                    // A null or non-positive result becomes 0, e.g. a conversion that yields null
                    // or a stored 0 both end as 0.
                    if (drenchVolume != null && drenchVolume > 0)
                    {
                        result.ActionDescription.DrenchVolume = drenchVolume.Value;
                    }
                    else
                    {
                        result.ActionDescription.DrenchVolume = 0;
                    }
                }

                result.ActionDescription.BurryingModeId = reader.GetNullableGuidFromDataReader("BurryingModeId");
                result.ActionDescription.BurryingDelayId = reader.GetNullableGuidFromDataReader("BurryingDelayId");
                // The modification and exclusion dates are marked UTC, while the start and end
                // dates above stay Unspecified.
                result.ActionDescription.LastModificationDate = reader.GetNullableDateFromDataReader("LastModificationUTCDate", DateTimeKind.Utc);
                result.ActionDescription.LastUserModificationUTCDate = reader.GetNullableDateFromDataReader("LastUserModificationUTCDate", DateTimeKind.Utc);
                result.ActionDescription.LastUserModificationUserId = reader.GetNullableGuidFromDataReader("LastUserModificationUserId");
                // A null origin becomes 0 before the cast to ActionOrigins.
                result.ActionDescription.LastUserModificationOrigin = (ActionOrigins)reader.GetNullableIntFromDataReader("ActionOriginId").GetValueOrDefault(0);
                result.ActionDescription.IsDiagPhytoExcluded = reader.GetBoolFromDataReader("IsDiagPhytoExcluded");
                result.ActionDescription.DiagPhytoExcludedDate = reader.GetNullableDateFromDataReader("DiagPhytoExcludedDate", DateTimeKind.Utc);
                result.ActionDescription.DiagPhytoExcludedUserId = reader.GetNullableGuidFromDataReader("DiagPhytoExcludedUserId");
            }

            return result;
        }

        /// <summary>
        /// Lazily creates the supply loader, refreshes its filter and conversions on every call,
        /// then rebuilds Result from Actions.
        /// </summary>
        internal void ActionSupplyLoad ()
        {
            if (ActionSupplyLoader == null)
            {
                ActionSupplyLoader = new ActionSupplyDalLoader(Connect, BR);
            }
            ActionSupplyLoader.Filter = Filter;
            ActionSupplyLoader.UnitConversions = UnitConversions;
            ActionSupplyLoader.Load(Actions);
            Result = Actions.Values.ToList();
        }

        /// <summary>
        /// Mirror of Read for sync rows; for a delete sync only Id is mapped, matching
        /// SetQueriedFieldsSync.
        /// </summary>
        private Common.Action.Action ReadSync (DataAccessReaderResult reader)
        {
            Common.Action.Action result = new Common.Action.Action();
            result.Id = reader.GetEntityId<Guid>("Id");

            if (SyncSqlQueryService.GetSyncAction() != SyncAction.Delete && InfoLevels.HasFlag(ActionInfoLevels.Description))
            {
                result.ActionDescription = new ActionDescription();

                result.ActionDescription.ActionStatusId = reader.GetInt32FromDataReader("ActionStatusId");
                result.ActionDescription.MotivationId = reader.GetNullableGuidFromDataReader("MotivationId");
                result.ActionDescription.HarvestYearId = reader.GetGuidFromDataReader("HarvestYearId");
                result.ActionDescription.OperationId = reader.GetGuidFromDataReader("OperationId");
                result.ActionDescription.ActionOrder = reader.GetInt32FromDataReader("ActionOrder");
                result.ActionDescription.StartingDate = reader.GetDateFromDataReader("StartingDate", DateTimeKind.Unspecified);
                result.ActionDescription.EndingDate = reader.GetNullableDateFromDataReader("EndingDate", DateTimeKind.Unspecified);
                result.ActionDescription.Duration = reader.GetInt32FromDataReader("Duration");
                result.ActionDescription.MotivationComment = reader.GetStringFromDataReader("MotivationComment");
                result.ActionDescription.SupportKindId = reader.GetInt32FromDataReader("SupportKindId");
                result.ActionDescription.FarmGroupId = reader.GetGuidFromDataReader("FarmGroupId");
                result.ActionDescription.DrenchVolume = reader.GetDecimalFromDataReader("DrenchVolume");
                result.ActionDescription.Comment = reader.GetStringFromDataReader("Comment");
                result.ActionDescription.IsVisible = reader.GetNullableSmallIntFromDataReader("IsVisible");
                result.ActionDescription.AdviceId = reader.GetNullableGuidFromDataReader("AdviceId");
                result.ActionDescription.StartTime = reader.GetNullableIntFromDataReader("StartTime");
                result.ActionDescription.FinishTime = reader.GetNullableIntFromDataReader("FinishTime");
                result.ActionDescription.EfficiencyId = reader.GetNullableIntFromDataReader("EfficiencyId");
                result.ActionDescription.IsBellatroPreco = (short)(reader.GetBoolFromDataReader("IsBellatroPreco") ? 1 : 0);
                result.ActionDescription.AgronomistThirdId = reader.GetNullableGuidFromDataReader("AgronomistThirdId");
                result.ActionDescription.AgronomicJustification = reader.GetStringFromDataReader("AgronomicJustification");
                result.ActionDescription.SourceId = reader.GetNullableSmallIntFromDataReader("SourceId");

                // Same drench-volume rule as Read: -1 becomes 0, then conversion by mode, then
                // null or non-positive values become 0.
                if (result.ActionDescription.DrenchVolume == -1)
                {
                    result.ActionDescription.DrenchVolume = 0;
                }
                else
                {
                    decimal? drenchVolume;
                    if (Filter.UnitConversionMode == UnitConversionMode.ReferenceUnit)
                    {
                        drenchVolume = CommonUnitRuleDalService.ConvertFromReferenceUnit(DrenchVolumeUnitId, result.ActionDescription.DrenchVolume, UnitConversions);
                    }
                    else
                    {
                        drenchVolume = result.ActionDescription.DrenchVolume;
                    }

                    if (drenchVolume != null && drenchVolume > 0)
                    {
                        result.ActionDescription.DrenchVolume = drenchVolume.Value;
                    }
                    else
                    {
                        result.ActionDescription.DrenchVolume = 0;
                    }
                }

                result.ActionDescription.BurryingModeId = reader.GetNullableGuidFromDataReader("BurryingModeId");
                result.ActionDescription.BurryingDelayId = reader.GetNullableGuidFromDataReader("BurryingDelayId");
                result.ActionDescription.LastModificationDate = reader.GetNullableDateFromDataReader("LastModificationUTCDate", DateTimeKind.Utc);
                result.ActionDescription.LastUserModificationUTCDate = reader.GetNullableDateFromDataReader("LastUserModificationUTCDate", DateTimeKind.Utc);
                result.ActionDescription.LastUserModificationUserId = reader.GetNullableGuidFromDataReader("LastUserModificationUserId");
                result.ActionDescription.LastUserModificationOrigin = (ActionOrigins)reader.GetNullableIntFromDataReader("ActionOriginId").GetValueOrDefault(0);
                result.ActionDescription.IsDiagPhytoExcluded = reader.GetBoolFromDataReader("IsDiagPhytoExcluded");
                result.ActionDescription.DiagPhytoExcludedDate = reader.GetNullableDateFromDataReader("DiagPhytoExcludedDate", DateTimeKind.Utc);
                result.ActionDescription.DiagPhytoExcludedUserId = reader.GetNullableGuidFromDataReader("DiagPhytoExcludedUserId");
            }

            return result;
        }

        #endregion

        #region Ids with dependency

        /// <summary>
        /// Returns a map from action id to the plots it touches, using the same filter as Load but
        /// the custom SELECT built below.
        /// </summary>
        public Dictionary<Guid, HashSet<Guid>> LoadIdsWithDependency ()
        {
            Dictionary<Guid, HashSet<Guid>> result = new Dictionary<Guid, HashSet<Guid>>();

            using (DataAccessSession<SqlDataExceptionHandlerAction> cns = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, BR))
            {
                string query = BuildQueryIdsWithDependency();
                using (DataAccessCommand command = cns.CreateSqlCommand(query))
                {
                    _qb.CopyParams(command.Parameters);
                    command.CompleteQuery("PV.Action", "Id", Threshold, Filter);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid actionId = reader.GetGuidValue("Id");
                            Guid plotId = reader.GetGuidValue("PlotId");

                            // An action on two plots arrives as two rows and ends as one key with
                            // a set of two plot ids; repeated pairs are absorbed by the set.
                            if (result.ContainsKey(actionId))
                            {
                                result[actionId].Add(plotId);
                            }
                            else
                            {
                                result.Add(actionId, new HashSet<Guid> { plotId });
                            }
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    cns.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the standard filter parameters, then replaces the select list and FROM clause
        /// with the action-plot join.
        /// </summary>
        internal string BuildQueryIdsWithDependency ()
        {
            SetQueryBuilderParameters();

            // DISTINCT keeps one row per action and plot pair even when several supports link
            // them.
            string fields = @"
SELECT DISTINCT
    PV.Action.Id, PV.Plot.Id AS PlotId";
            // The joins match on DomainId at each step as well as on the action and support ids,
            // linking actions to plots through their supports.
            string from = @"
FROM
    PV.Action
    INNER JOIN PV.ActionSupport ON PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id
    INNER JOIN PV.Plot ON PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId
";

            _qb.BuildSpecific(fields, from);
            return _qb.Query;
        }

        /// <summary>
        /// Reports the parameter names currently held by the builder, so it reflects the last query
        /// built.
        /// </summary>
        internal List<string> GetParamNames ()
        {
            return _qb.Params.Select(item => item.ParameterName).ToList();
        }

        #endregion
    }
}
