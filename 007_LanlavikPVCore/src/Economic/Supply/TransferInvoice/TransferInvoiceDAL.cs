/*
 * Reads and writes transfer invoices for the current domain: header rows in PV.TransferInvoice
 * plus their item lists through TransferInvoiceItemDAL, with every query limited by @DomainId.
 * Each public operation opens a DataAccessSession over Connect, reports errors into the shared BR,
 * and calls Complete only while BR is still successful. Nested DAL instances are built on
 * session.Connection and the same BR, so their work runs on the outer session's connection and
 * their failures stop the outer steps. Writes follow a fixed order: reload the stored state where
 * needed, run TransferInvoiceInvalidater and InvalidateEconomic on the affected farm and
 * harvest-year pairs, change the headers, then handle the items. Deletes by harvest year or farm
 * first collect invoice ids and then reuse Delete.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
    using Lanlavik.PV.Common.Sync;
    using Lanlavik.PV.Common.Threshold;
    using Lanlavik.PV.Core.Economic.Supply.Invalidater;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.Progiciel.Data;

    /// <summary>
    /// Besides the cached BR it holds only Connect, so every call on one instance reports into the
    /// same BusinessResult unless BR is replaced.
    /// </summary>
    public sealed class TransferInvoiceDAL
    {
        #region " Fields "

        /// <summary>
        /// Backing field for BR; stays null until BR is first read.
        /// </summary>
        private BusinessResult _br;

        #endregion

        #region " Queries "

        private const string AddQuery = @"INSERT INTO PV.TransferInvoice (Id, DomainId, HarvestYearId, SourceFarmId, DestinationFarmId, InvoiceDate, Comment)
SELECT Id, DomainId, HarvestYearId, SourceFarmId, DestinationFarmId, InvoiceDate, Comment FROM @TIDT";

        private const string UpdateQuery = @"UPDATE TI SET
TI.HarvestYearId = TIDT.HarvestYearId
, TI.SourceFarmId = TIDT.SourceFarmId
, TI.DestinationFarmId = TIDT.DestinationFarmId
, TI.InvoiceDate = TIDT.InvoiceDate
, TI.Comment = TIDT.Comment
FROM @TIDT TIDT
INNER JOIN PV.TransferInvoice TI ON TIDT.DomainId = TI.DomainId AND TIDT.Id = TI.Id
WHERE TI.DomainId = @DomainId;";

        /// <summary>
        /// Removes header rows only. Delete removes the items through TransferInvoiceItemDAL before
        /// running this query.
        /// </summary>
        private const string DeleteQuery = @"DELETE TI
FROM @TiIds TIIds
INNER JOIN PV.TransferInvoice TI ON TIIds.Id = TI.Id AND TI.DomainId = @DomainId;";

        /// <summary>
        /// Lists the invoices of the given harvest years. DeleteFromHarvestYearIds reads this
        /// before calling Delete.
        /// </summary>
        private const string LoadTIdsFromHYIds = @"SELECT TI.Id
FROM @HarvestYearIds HY
INNER JOIN PV.TransferInvoice TI ON HY.Id = TI.HarvestYearId AND TI.DomainId = @DomainId;";

        private const string LoadTIdsFromFarmIds = @"SELECT DISTINCT TI.Id
FROM @FarmIds F
INNER JOIN PV.TransferInvoice TI ON (F.Id = TI.SourceFarmId OR F.Id = TI.DestinationFarmId) AND TI.DomainId = @DomainId;";

        /// <summary>
        /// Changes only HarvestYearId for the listed ids. Farms, date, comment and items are left
        /// as they are.
        /// </summary>
        private const string MoveToQuery = @"UPDATE TI SET
TI.HarvestYearId = @HarvestYearId
FROM PV.TransferInvoice TI
WHERE TI.DomainId = @DomainId
AND TI.Id IN (SELECT Id FROM @Ids);";

        #endregion

        #region " Properties "

        /// <summary>
        /// Created on first read, so reading BR never yields null; assigning null makes the next
        /// read create a fresh BusinessResult.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (this._br == null)
                {
                    this._br = new BusinessResult();
                }

                return this._br;
            }
            set { this._br = value; }
        }

        /// <summary>
        /// Connection handed to each DataAccessSession this class opens. Nested DALs receive
        /// session.Connection instead.
        /// </summary>
        public ConnectBase Connect { get; set; }

        #endregion

        #region " Methodes "

        /// <summary>
        /// Yields the SyncEntity threshold when fil contains the OnlyId flag, and null otherwise.
        /// This is a HasFlag test, while Load compares fil to OnlyId with equality.
        /// </summary>
        public int? GetThreshold(FilterInfoLevels fil, ConnectBase connect)
        {
            if (fil.HasFlag(FilterInfoLevels.OnlyId))
            {
                return ThresholdService.GetThresholdValue(ThresholdConcept.SyncEntity, connect as Connect, this.BR);
            }

            return null;
        }

        /// <summary>
        /// Builds the filter from the arguments. A null farmIds means no farm filter, and an empty
        /// farmIds returns no rows. A non-empty farmIds joins on SourceFarmId only, so invoices
        /// whose listed farm is only the destination are not returned. For harvestYearId, null
        /// means no filter, a value GuidHelper.IsNullOrEmpty reports as empty returns no rows, and
        /// any other value filters on it. SetLoadParameters must apply the same tests so each
        /// parameter exists exactly when the text uses it.
        /// </summary>
        public static string GetLoadQuery(IEnumerable<Guid> farmIds, Guid? harvestYearId)
        {
            StringBuilder sbQuery = new StringBuilder();

            sbQuery.AppendLine("@SELECT TI.Id, TI.HarvestYearId, TI.SourceFarmId, TI.DestinationFarmId, TI.InvoiceDate, TI.Comment");
            sbQuery.AppendLine("@FROM PV.TransferInvoice TI");

            // Uses the same test as SetLoadParameters, so @FarmIds is only referenced when it is
            // supplied.
            if (farmIds?.Any() == true)
            {
                sbQuery.AppendLine("INNER JOIN @FarmIds F ON TI.SourceFarmId = F.Id AND TI.DomainId = @DomainId");
            }

            sbQuery.AppendLine("@WHERE TI.DomainId = @DomainId");

            // An explicit empty list means no farm at all rather than every farm, so the condition
            // is made false.
            if (farmIds != null && !farmIds.Any())
            {
                sbQuery.AppendLine("AND 1 = 0");
            }

            // Example: a value of null adds nothing, Guid.Empty adds "AND 1 = 0", and any other
            // Guid adds the @HarvestYearId filter.
            if (harvestYearId != null)
            {
                if (GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    sbQuery.AppendLine("AND 1 = 0");
                }
                else
                {
                    sbQuery.AppendLine("AND TI.HarvestYearId = @HarvestYearId");
                }
            }

            sbQuery.AppendLine(";");

            return sbQuery.ToString();
        }

        private static string GetLoadByIdsQuery(IEnumerable<Guid> ids)
        {
            StringBuilder sbQuery = new StringBuilder();

            sbQuery.AppendLine("SELECT TI.Id, TI.HarvestYearId, TI.SourceFarmId, TI.DestinationFarmId, TI.InvoiceDate, TI.Comment");
            sbQuery.AppendLine("FROM PV.TransferInvoice TI");

            if (ids.IsNotNullOrEmpty())
            {
                sbQuery.AppendLine("INNER JOIN @Ids I ON TI.Id = I.Id AND TI.DomainId = @DomainId");
            }

            sbQuery.AppendLine("WHERE TI.DomainId = @DomainId");

            if (!ids.Any())
            {
                sbQuery.AppendLine("AND 1 = 0");
            }

            sbQuery.AppendLine(";");

            return sbQuery.ToString();
        }

        private static void SetLoadParameters(IDataParameterCollection parameters, IEnumerable<Guid> farmIds, Guid? harvestYearId)
        {
            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (farmIds?.Any() == true)
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            }

            if (harvestYearId != null && !GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
            }
        }

        private static void SetLoadByIdsParameters(IDataParameterCollection parameters, IEnumerable<Guid> ids)
        {
            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            if (ids.IsNotNullOrEmpty())
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
            }
        }

        /// <summary>
        /// Builds one invoice from the current reader row. The id is also returned separately so
        /// callers can key a dictionary. For SyncAction.Delete only the id is read and the other
        /// fields keep their defaults.
        /// </summary>
        private static void ReadTransferInvoice(DataAccessReaderResult reader, out Common.Economic.Supply.TransferInvoice.TransferInvoice ti, out Guid id, SyncAction syncAction)
        {
            ti = new Common.Economic.Supply.TransferInvoice.TransferInvoice();

            id = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
            ti.Id = id;

            if (syncAction != SyncAction.Delete)
            {
                ti.HarvestYearId = reader.GetGuidFromDataReader("HarvestYearId");
                ti.SourceFarmId = reader.GetGuidFromDataReader("SourceFarmId");
                ti.DestinationFarmId = reader.GetGuidFromDataReader("DestinationFarmId");
                ti.InvoiceDate = reader.GetDateFromDataReader("InvoiceDate");
                ti.Comment = reader.GetStringFromDataReader("Comment");
            }
        }

        /// <summary>
        /// Loads invoices with their items. The sync action taken from the sync context decides
        /// whether full rows or ids only are read. The SyncEntity threshold is passed to
        /// CompleteQuery with the table, alias and key column. When fil is exactly OnlyId, the read
        /// list is passed to SaveLastEntityId with the same threshold.
        /// </summary>
        public List<Common.Economic.Supply.TransferInvoice.TransferInvoice> Load(IEnumerable<Guid> farmIds, Guid? harvestYearId, FilterInfoLevels fil)
        {
            SyncSqlQueryService.CheckSyncNullParameter(fil == FilterInfoLevels.OnlyId);
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            Dictionary<Guid, Common.Economic.Supply.TransferInvoice.TransferInvoice> invoicesDict;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.SyncEntity, session.Connection as Connect, this.BR);
                using (DataAccessCommand command = session.CreateSqlCommand(GetLoadQuery(farmIds, harvestYearId)))
                {
                    SetLoadParameters(command.Parameters, farmIds, harvestYearId);
                    SqlQueryService.CompleteQuery(command, "PV.TransferInvoice", "TI", "Id", thresholdValue);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        List<Common.Economic.Supply.TransferInvoice.TransferInvoice> invoices = new List<Common.Economic.Supply.TransferInvoice.TransferInvoice>();

                        while (reader.Read())
                        {
                            ReadTransferInvoice(reader, out Common.Economic.Supply.TransferInvoice.TransferInvoice ti, out Guid id, syncAction);
                            invoices.Add(ti);
                        }

                        // ToDictionary throws ArgumentException if the result holds the same Id
                        // twice.
                        invoicesDict = invoices.ToDictionary(item => item.Id);

                        if (fil == FilterInfoLevels.OnlyId)
                        {
                            invoices.SaveLastEntityId(item => item.Id, thresholdValue);
                        }
                    }
                }

                // On failure, headers are returned without items and Complete is not called on the
                // session.
                if (!this.BR.IsSuccess)
                {
                    return invoicesDict.Values.ToList();
                }

                TransferInvoiceItemDAL transferInvoiceItemDal = new TransferInvoiceItemDAL() { BR = this.BR, Connect = session.Connection };
                // Items for all invoices are fetched in one call. The loop below indexes
                // items[kvp.Key] for every invoice, so the result must hold a key for each id, or
                // the indexer throws KeyNotFoundException.
                Dictionary<Guid, List<Common.Economic.Supply.TransferInvoice.TransferInvoiceItem>> items = transferInvoiceItemDal.Load(invoicesDict.Keys);

                foreach (KeyValuePair<Guid, Common.Economic.Supply.TransferInvoice.TransferInvoice> kvp in invoicesDict)
                {
                    // Each invoice gets its own new list even when it has no items, so
                    // TransferInvoiceItems is never null on returned invoices.
                    kvp.Value.TransferInvoiceItems = new List<Common.Economic.Supply.TransferInvoice.TransferInvoiceItem>();

                    if (items[kvp.Key].Count > 0)
                    {
                        kvp.Value.TransferInvoiceItems.AddRange(items[kvp.Key]);
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return invoicesDict.Values.ToList();
        }

        /// <summary>
        /// Returns the stored state of the given invoices with items. Update and Delete use it to
        /// capture data before changing it. It always reads full rows through SyncAction.Save,
        /// whatever the sync context. Ids not found are simply absent from the result.
        /// Dictionary.Add throws if the reader returns an Id twice.
        /// </summary>
        public List<Common.Economic.Supply.TransferInvoice.TransferInvoice> LoadByIds(IEnumerable<Guid> ids)
        {
            Dictionary<Guid, Common.Economic.Supply.TransferInvoice.TransferInvoice> invoicesDict = new Dictionary<Guid, Common.Economic.Supply.TransferInvoice.TransferInvoice>();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(GetLoadByIdsQuery(ids)))
                {
                    SetLoadByIdsParameters(command.Parameters, ids);
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ReadTransferInvoice(reader, out Common.Economic.Supply.TransferInvoice.TransferInvoice ti, out Guid id, SyncAction.Save);
                            invoicesDict.Add(id, ti);
                        }
                    }
                }

                TransferInvoiceItemDAL transferInvoiceItemDal = new TransferInvoiceItemDAL() { BR = this.BR, Connect = session.Connection };
                Dictionary<Guid, List<Common.Economic.Supply.TransferInvoice.TransferInvoiceItem>> items = transferInvoiceItemDal.Load(invoicesDict.Keys);

                foreach (KeyValuePair<Guid, Common.Economic.Supply.TransferInvoice.TransferInvoice> kvp in invoicesDict)
                {
                    kvp.Value.TransferInvoiceItems = new List<Common.Economic.Supply.TransferInvoice.TransferInvoiceItem>();

                    if (items[kvp.Key].Count > 0)
                    {
                        kvp.Value.TransferInvoiceItems.AddRange(items[kvp.Key]);
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return invoicesDict.Values.ToList();
        }

        /// <summary>
        /// Null or empty input returns before any session is opened. Invalidation runs before the
        /// insert so it sees the invoices' farm and harvest-year pairs. Items are added only after
        /// the header insert succeeded, and are keyed by invoice Id.
        /// </summary>
        public void Add(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> tis)
        {
            if (tis == null || !tis.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                // Recherche des FarmHarvestYear concernées et invalidation des plans de cultures associés
                new TransferInvoiceInvalidater(this.BR, session.Connection as Connect).AddOrDeleteExecute(tis);
                InvalidateEconomic(tis, session.Connection, this.BR);
                TransferInvoiceDataTable dataTable = new TransferInvoiceDataTable
                {
                    DomainId = SqlQueryService.GetCurrentDomainId(),
                    TransferInvoices = tis,
                };

                using (DataTable dt = dataTable.Get())
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(AddQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@TIDT", "PV.TransferInvoiceTableType", dt));
                        // Links the command to the sync context for SyncConcept.TransferInvoice,
                        // as every write command in this class does.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.TransferInvoice, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (this.BR.IsSuccess)
                {
                    TransferInvoiceItemDAL transferInvoiceItemDal = new TransferInvoiceItemDAL() { BR = this.BR, Connect = session.Connection };
                    // ToDictionary throws ArgumentException if two input invoices share an Id.
                    transferInvoiceItemDal.Add(tis.ToDictionary(item => item.Id, item => item.TransferInvoiceItems));
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// The stored versions are loaded first so that invalidation covers both the old and the
        /// new farm and harvest-year pairs. For example, changing an invoice's source from F1 to F3
        /// in year Y invalidates (F1,Y), (F3,Y) and the destination pair. Items are replaced
        /// wholesale: all existing items of these invoices are deleted, then the submitted lists
        /// are added.
        /// </summary>
        public void Update(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> tis)
        {
            if (tis == null || !tis.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                // Recherche des entrées actuelles
                IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> oldTransferInvoices =
                    new TransferInvoiceDAL { Connect = session.Connection, BR = this.BR }
                        .LoadByIds(tis.Select(item => item.Id));

                // Recherche des FarmHarvestYear concernées et invalidation des plans de cultures associés
                new TransferInvoiceInvalidater(this.BR, session.Connection as Connect).UpdateExecute(tis, oldTransferInvoices);
                // Concatenating new and old states lets InvalidateEconomic's Distinct merge pairs
                // that did not change.
                InvalidateEconomic(tis.Concat(oldTransferInvoices), session.Connection, this.BR);

                TransferInvoiceDataTable dataTable = new TransferInvoiceDataTable
                {
                    DomainId = SqlQueryService.GetCurrentDomainId(),
                    TransferInvoices = tis,
                };

                using (DataTable dt = dataTable.Get())
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(UpdateQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@TIDT", "PV.TransferInvoiceTableType", dt));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.TransferInvoice, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (this.BR.IsSuccess)
                {
                    TransferInvoiceItemDAL transferInvoiceItemDal = new TransferInvoiceItemDAL() { BR = this.BR, Connect = session.Connection };
                    transferInvoiceItemDal.Delete(tis.Select(item => item.Id));

                    if (this.BR.IsSuccess)
                    {
                        Dictionary<Guid, List<Common.Economic.Supply.TransferInvoice.TransferInvoiceItem>> items = tis.ToDictionary(item => item.Id, item => item.TransferInvoiceItems);
                        // The dictionary has one entry per invoice, including entries whose item
                        // list is empty.
                        if (items.Values.Count > 0)
                        {
                            transferInvoiceItemDal.Add(items);
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Stored invoices are reloaded to learn their farms and harvest years before they
        /// disappear; ids not found in the table contribute nothing to invalidation. Items are
        /// deleted before the headers. If the reload fails, nothing is invalidated or deleted.
        /// </summary>
        public void Delete(IEnumerable<Guid> tiIds)
        {
            if (tiIds == null || !tiIds.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                // Recherche des entrées actuelles
                List<Common.Economic.Supply.TransferInvoice.TransferInvoice> oldTransferInvoices =
                    new TransferInvoiceDAL { Connect = session.Connection, BR = this.BR }
                        .LoadByIds(tiIds);

                if (this.BR.IsSuccess)
                {
                    // Recherche des FarmHarvestYear concernées et invalidation des plans de cultures associés
                    new TransferInvoiceInvalidater(this.BR, session.Connection as Connect).AddOrDeleteExecute(oldTransferInvoices);
                    InvalidateEconomic(oldTransferInvoices, session.Connection, this.BR);

                    new TransferInvoiceItemDAL() { BR = this.BR, Connect = session.Connection }.Delete(tiIds);

                    using (DataAccessCommand command = session.CreateSqlCommand(DeleteQuery))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TiIds", tiIds));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.TransferInvoice, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Collects the matching invoice ids, then deletes them through Delete on a nested instance
        /// so invalidation and item removal still run. If no invoice matches, Delete returns at
        /// once and the session is completed.
        /// </summary>
        public void DeleteFromHarvestYearIds(IEnumerable<Guid> harvestYearIds)
        {
            if (harvestYearIds == null || !harvestYearIds.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                List<Guid> tiIds = new List<Guid>();
                using (DataAccessCommand command = session.CreateSqlCommand(LoadTIdsFromHYIds))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tiIds.Add(reader.GetGuidFromDataReader("Id"));
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    new TransferInvoiceDAL { Connect = session.Connection, BR = this.BR }.Delete(tiIds);
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Same flow as DeleteFromHarvestYearIds, matching invoices whose source or destination
        /// farm is listed.
        /// </summary>
        public void DeleteFromFarmIds(IEnumerable<Guid> farmIds)
        {
            if (farmIds == null || !farmIds.Any())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                List<Guid> tiIds = new List<Guid>();
                using (DataAccessCommand command = session.CreateSqlCommand(LoadTIdsFromFarmIds))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tiIds.Add(reader.GetGuidFromDataReader("Id"));
                        }
                    }
                }

                if (this.BR.IsSuccess)
                {
                    new TransferInvoiceDAL { Connect = session.Connection, BR = this.BR }.Delete(tiIds);
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Moves invoices to another harvest year. The caller's list is deep-copied, and only the
        /// copies get the new HarvestYearId, so the originals keep the old year. Both versions are
        /// passed to the invalidater, and both old and new years are passed to InvalidateEconomic.
        /// The SQL update changes only HarvestYearId and leaves the items untouched.
        /// </summary>
        internal void MoveToAnotherHarvestYear(List<Common.Economic.Supply.TransferInvoice.TransferInvoice> transferInvoices, Guid harvestYearId)
        {
            if (transferInvoices.IsNullOrEmpty())
            {
                return;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoice>(this.Connect, this.BR))
            {
                List<Common.Economic.Supply.TransferInvoice.TransferInvoice> newTransferInvoices = new List<Common.Economic.Supply.TransferInvoice.TransferInvoice>();
                CloneableManager.DeepCopy(transferInvoices, newTransferInvoices);
                foreach (Common.Economic.Supply.TransferInvoice.TransferInvoice transferInvoice in newTransferInvoices)
                {
                    transferInvoice.HarvestYearId = harvestYearId;
                }

                new TransferInvoiceInvalidater(this.BR, session.Connection as Connect).UpdateExecute(transferInvoices, newTransferInvoices);
                InvalidateEconomic(transferInvoices.Concat(newTransferInvoices), session.Connection, this.BR);

                using (DataAccessCommand command = session.CreateSqlCommand(MoveToQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", transferInvoices.Select(invoice => invoice.Id)));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.TransferInvoice, command);
                    command.ExecuteNonQuery();
                }

                if (this.BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Invalidates economic data for every distinct (farm, harvest year) pair touched by the
        /// invoices, using both source and destination farms. For example, invoices F1→F2 in Y and
        /// F1→F3 in Y give (F1,Y), (F2,Y) and (F3,Y), because Tuple equality lets Distinct drop the
        /// repeated (F1,Y).
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> invoices, ConnectBase conn, BusinessResult br)
        {
            // The query only returns the supplied pairs as FarmId and HarvestYearId columns, for
            // EconomicDalService.InvalidateEconomicFarms to consume.
            string query = @"
SELECT Ids.Value1 AS FarmId, Ids.Value2 AS HarvestYearId
FROM @FarmHarvestYearIds Ids
";
            List<Microsoft.Data.SqlClient.SqlParameter> p = new();
            // The list is materialised once, so the parameter holds a fixed set of pairs and
            // invoices is enumerated only while building it.
            p.Add(SqlQueryService.CreateNListParameter("@FarmHarvestYearIds", invoices
                .Select(item => Tuple.Create(item.SourceFarmId, item.HarvestYearId))
                .Concat(invoices.Select(item => Tuple.Create(item.DestinationFarmId, item.HarvestYearId)))
                .Distinct()
                .ToList()));
            EconomicDalService.InvalidateEconomicFarms(query, true, p, conn, br);
        }
        #endregion
    }
}
