/*
 * Stores the lines of a supply entry as rows of PV.ItemSupplyEntry, together with each line's
 * links to batch numbers in PV.ItemSupplyEntry_SupplyBatchNumber. Add and Update write each line
 * with its quantity, stock before entry and price converted to reference units through the given
 * conversions dictionary. Add then inserts the line's batch links, while Update deletes and
 * re-inserts them. Delete and DeleteFromEntries remove the batch links first and then the lines.
 * Each method opens a DataAccessSession on the given connection, and nested helpers open their own
 * sessions on session.Connection. Complete is called only while the BusinessResult still reports
 * success.
 */
namespace Lanlavik.PV.Core.Economic.Supply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Common.Supply;
    using Lanlavik.PV.Core.List.Unit;

    /// <summary>
    /// Each step reports problems through the BusinessResult it is given, and later steps check
    /// IsSuccess before they run. Constraint errors go to SqlDataExceptionHandlerItemSupplyEntry,
    /// which turns them into business errors.
    /// </summary>
    public static class ItemSupplyEntryDalService
    {

        /// <summary>
        /// Rewrites existing lines, matched by Id. SupplyEntryId and DomainId are not in the SET
        /// list, so a line stays attached to its entry. supplyEntryKindId only decides what
        /// DisplayUnitId holds. After the rows are written, the line's batch-number links are
        /// replaced to match SupplyBatchNumberIds.
        /// </summary>
        internal static void Update(int supplyEntryKindId, ItemSupplyEntryCollection itemSupplyEntries, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult businessResult)
        {
            // A null or empty collection returns before any session or command is created.
            if (itemSupplyEntries.IsNullOrEmpty())
            {
                return;
            }

            string itemSupplyEntryUpdateCommand =
                @" UPDATE PV.ItemSupplyEntry
                               SET SupplyId = @SupplyId
                                   ,SupplyOrder = @SupplyOrder
                                   ,Quantity = @Quantity
                                   ,PurchaseUnit = @PurchaseUnit
                                   ,StockBeforeEntry = @StockBeforeEntry
                                   ,IsUpdatedStock = @IsUpdatedStock
                                   ,Price = @Price
                                   ,DiscountAmount = @DiscountAmount
                                   ,DisplayUnitId = @DisplayUnitId
                        WHERE PV.ItemSupplyEntry.Id = @Id;";


            using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(itemSupplyEntryUpdateCommand))
                {
                    // Gives the handler the collection being written so that a constraint error
                    // can be related to a line; ForeignKeyAnalysis receives the entity.
                    session.ExceptionHandler.Items = itemSupplyEntries;
                    foreach (ItemSupplyEntry itemSupplyEntry in itemSupplyEntries)
                    {
                        // The same command is reused for every line. Without clearing it,
                        // @DisplayUnitId, which is added with Parameters.Add, would pile up as a
                        // duplicate parameter from the second line on.
                        cmd.ClearParams();
                        cmd.SetParam("@Id", itemSupplyEntry.Id);
                        cmd.SetParam("@SupplyId", itemSupplyEntry.SupplyId);
                        cmd.SetParam("@SupplyOrder", itemSupplyEntry.SupplyOrder);

                        // Quantity and StockBeforeEntry are stored in the reference unit,
                        // converted from the line's UnitId using unitConversions.
                        cmd.SetParam("@Quantity", CommonUnitRuleDalService.ConvertToReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.Quantity, unitConversions));
                        cmd.SetParam("@PurchaseUnit", itemSupplyEntry.PurchaseUnit ? 1 : 0);
                        cmd.SetParam("@StockBeforeEntry", CommonUnitRuleDalService.ConvertToReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.StockBeforeEntry, unitConversions));
                        // Every write stores IsUpdatedStock as No, whatever the entity holds.
                        cmd.SetParam("@IsUpdatedStock", (int)Lanlavik.Data.YesNo.No);
                        // Price goes through the denominator conversion instead of
                        // ConvertToReferenceUnit, because it is an amount per unit rather than a
                        // quantity.
                        cmd.SetParam("@Price", UnitHelper.ConvertToDenominatorReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.Price, unitConversions));
                        cmd.SetParam("@DiscountAmount", itemSupplyEntry.DiscountAmount);

                        // Stock-inventory lines store a NULL display unit. Every other kind keeps
                        // the line's UnitId as DisplayUnitId.
                        if (supplyEntryKindId == (int)SupplyEntryKinds.StockInventory)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DisplayUnitId", default(Guid?)));
                        }
                        else
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DisplayUnitId", itemSupplyEntry.UnitId));
                        }

                        cmd.ExecuteNonQuery();
                    }
                }

                // Batch links are rewritten only after every line update has succeeded. The helper
                // runs on this session's connection.
                if (businessResult.IsSuccess)
                {
                    UpdateBatchNumbers(itemSupplyEntries, session.Connection, businessResult);
                }

                // Complete is reached only when both the row updates and the batch-link rewrite
                // left the result successful.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes lines by Id, limited to the current domain. A null or empty id list returns at
        /// once.
        /// </summary>
        internal static void Delete(IEnumerable<Guid> itemSupplyEntryIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (itemSupplyEntryIds.IsNullOrEmpty())
            {
                return;
            }

            string itemSupplyEntryDeleteCommand =
                @" DELETE FROM PV.ItemSupplyEntry
                        WHERE PV.ItemSupplyEntry.Id IN (Select Id FROM @ItemSupplyEntryIds)
                        AND PV.ItemSupplyEntry.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
            {
                // The batch links are deleted first, since they point at the lines through
                // ItemSupplyEntryId. The HashSet drops repeated ids before they are sent.
                DeleteBatchNumbersFromLines(new HashSet<Guid>(itemSupplyEntryIds), session.Connection, businessResult);


                using (DataAccessCommand cmd = session.CreateSqlCommand(itemSupplyEntryDeleteCommand))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ItemSupplyEntryIds", itemSupplyEntryIds));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Removes every line whose SupplyEntryId is in supplyEntryIds, together with those lines'
        /// batch links, in the current domain. Note that the parameter order differs from the other
        /// methods: businessResult comes before connect.
        /// </summary>
        internal static void DeleteFromEntries(List<Guid> supplyEntryIds, BusinessResult businessResult, Lanlavik.Data.ConnectBase connect)
        {
            string cmdText =
               @" DELETE PV.ItemSupplyEntry
                        FROM PV.ItemSupplyEntry
                        WHERE PV.ItemSupplyEntry.SupplyEntryId IN (Select Id FROM @supplyEntryIds)
                        AND PV.ItemSupplyEntry.DomainId = @DomainId;";

            using (DataAccessSession<SqlDataExceptionHandler<SqlDataExceptionHandlerItemSupplyEntry>> session = new DataAccessSession<SqlDataExceptionHandler<SqlDataExceptionHandlerItemSupplyEntry>>(connect, businessResult))
            {

                // This has to run while the lines still exist. The link delete finds its rows by
                // joining to PV.ItemSupplyEntry on SupplyEntryId, so once the lines are gone it
                // would match nothing.
                DeleteBatchNumbersFromEntries(supplyEntryIds, session.Connection, businessResult);

                using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@supplyEntryIds", supplyEntryIds));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Inserts new lines under supplyEntryId in the current domain, then inserts their batch
        /// links. Lines that are null or have an empty SupplyId are skipped silently.
        /// </summary>
        internal static void Add(ItemSupplyEntryCollection itemSupplyEntries, int supplyEntryKindId, Guid supplyEntryId, Dictionary<Guid, decimal> unitConversions, ConnectBase connect, BusinessResult businessResult)
        {
            if (itemSupplyEntries.IsNullOrEmpty())
            {
                return;
            }
            const string itemSupplyEntryInsertCommand =
                @"INSERT INTO PV.ItemSupplyEntry (Id, SupplyEntryId, SupplyId, DomainId, SupplyOrder, Quantity, PurchaseUnit, StockBeforeEntry, IsUpdatedStock, Price, DiscountAmount, DisplayUnitId)
                        VALUES (@Id, @SupplyEntryId, @SupplyId, @DomainId, @SupplyOrder, @Quantity, @PurchaseUnit, @StockBeforeEntry, @IsUpdatedStock, @Price, @DiscountAmount, @DisplayUnitId);";


            using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(itemSupplyEntryInsertCommand))
                {
                    session.ExceptionHandler.Items = itemSupplyEntries;

                    foreach (ItemSupplyEntry itemSupplyEntry in itemSupplyEntries)
                    {
                        // The same filter is repeated where the batch links are added, so links
                        // are only written for lines that were inserted here.
                        if (itemSupplyEntry != null && !itemSupplyEntry.SupplyId.IsEqual(Guid.Empty))
                        {
                            cmd.Parameters.Clear();

                            // A missing Id gets a new Guid written back onto the entity.
                            // AddBatchNumbers later reads itemSupplyEntry.Id for the link rows,
                            // and the caller also sees the assigned Id.
                            if (itemSupplyEntry.Id.IsNullOrEmpty())
                            {
                                itemSupplyEntry.Id = Guid.NewGuid();
                            }

                            cmd.SetParam("@Id", itemSupplyEntry.Id);
                            cmd.SetParam("@SupplyEntryId", supplyEntryId);
                            cmd.SetParam("@SupplyId", itemSupplyEntry.SupplyId);
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            cmd.SetParam("@SupplyOrder", itemSupplyEntry.SupplyOrder);

                            cmd.SetParam("@PurchaseUnit", itemSupplyEntry.PurchaseUnit ? 1 : 0);
                            cmd.SetParam("@IsUpdatedStock", (int)Lanlavik.Data.YesNo.No);

                            cmd.SetParam("@DiscountAmount", itemSupplyEntry.DiscountAmount);

                            // Unit conversion happens only when UnitId is set. Without a unit,
                            // quantity, stock and price are stored unchanged.
                            if (!itemSupplyEntry.UnitId.IsNullOrEmpty())
                            {
                                cmd.SetParam("@Quantity", CommonUnitRuleDalService.ConvertToReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.Quantity, unitConversions));
                                cmd.SetParam("@StockBeforeEntry", CommonUnitRuleDalService.ConvertToReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.StockBeforeEntry, unitConversions));
                                cmd.SetParam("@Price", UnitHelper.ConvertToDenominatorReferenceUnit(itemSupplyEntry.UnitId, itemSupplyEntry.Price, unitConversions));
                            }
                            else
                            {
                                cmd.SetParam("@Quantity", itemSupplyEntry.Quantity);
                                cmd.SetParam("@StockBeforeEntry", itemSupplyEntry.StockBeforeEntry);
                                cmd.SetParam("@Price", itemSupplyEntry.Price);
                            }

                            // Same display-unit rule as Update: NULL for stock inventory,
                            // otherwise the line's UnitId.
                            if (supplyEntryKindId == (int)SupplyEntryKinds.StockInventory)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DisplayUnitId", default(Guid?)));
                            }
                            else
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@DisplayUnitId", itemSupplyEntry.UnitId));
                            }

                            cmd.ExecuteNonQuery();

                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        // The links are built from a new collection filtered with the same test as
                        // the insert loop.
                        AddBatchNumbers(new ItemSupplyEntryCollection(itemSupplyEntries.Where(item => item != null && !item.SupplyId.IsEqual(Guid.Empty))), session.Connection, businessResult);
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Collects one row for each batch id of each line, as the pair (SupplyBatchNumberId,
        /// ItemSupplyEntryId) plus the current DomainId. It inserts all of them with a single
        /// INSERT…SELECT from a table-valued parameter. For example, two lines holding 2 and 1
        /// batch ids give 3 rows and one command. Lines with null SupplyBatchNumberIds add nothing.
        /// </summary>
        public static void AddBatchNumbers(ItemSupplyEntryCollection itemSupplyEntries, ConnectBase connect, BusinessResult businessResult)
        {
            // An empty collection opens no session.
            if (!itemSupplyEntries.Any())
            {
                // nothing to do
            }
            else
            {
                // The method keeps its own result so that Complete depends only on this step's
                // outcome, even if the caller's result already holds errors. The result is merged
                // back at the end.
                BusinessResult businessResultAddBatchNumbers = new BusinessResult();
                using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResultAddBatchNumbers))
                {
                    const string cmdText =
                        @"INSERT INTO PV.ItemSupplyEntry_SupplyBatchNumber (SupplyBatchNumberId, ItemSupplyEntryId, DomainId)
                                     SELECT SupplyBatchNumberId, ItemSupplyEntryId, DomainId
                                     FROM @itemSupplyEntrySupplyBatchNumberTable ; ";

                    using (System.Data.DataTable itemSupplyEntrySupplyBatchNumberTable = ItemSupplyEntrySupplyBatchNumberTable.Create())
                    {
                        // The domain is read once and used for every row.
                        int CurrentDomainId = SqlQueryService.GetCurrentDomainId();
                        foreach (ItemSupplyEntry itemSupplyEntry in itemSupplyEntries)
                        {
                            if (itemSupplyEntry.SupplyBatchNumberIds != null)
                            {
                                foreach (Guid supplyBatchNumberId in itemSupplyEntry.SupplyBatchNumberIds)
                                {
                                    ItemSupplyEntrySupplyBatchNumberTableData dr = new ItemSupplyEntrySupplyBatchNumberTableData();
                                    dr.ItemSupplyEntryId = itemSupplyEntry.Id;
                                    dr.SupplyBatchNumberId = supplyBatchNumberId;
                                    dr.DomainId = CurrentDomainId;
                                    ItemSupplyEntrySupplyBatchNumberTable.Insert(itemSupplyEntrySupplyBatchNumberTable, dr);
                                }
                            }
                        }
                        // If no line had any batch ids, no command is sent.
                        if (itemSupplyEntrySupplyBatchNumberTable.Rows.Count > 0)
                        {
                            using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                            {
                                // The table's column names must match the ones the SELECT reads
                                // and the PV.ItemSupplyEntrySupplyBatchNumberTableType type.
                                cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@itemSupplyEntrySupplyBatchNumberTable", "PV.ItemSupplyEntrySupplyBatchNumberTableType", itemSupplyEntrySupplyBatchNumberTable));
                                using (cmd.ExecuteNonQuery())
                                {
                                }
                            }
                        }
                    }
                    if (businessResultAddBatchNumbers.IsSuccess)
                    {
                        session.Complete();
                    }

                    // Merges this step's errors into the caller's result, which is what Update and
                    // Add check afterwards.
                    businessResult.Merge(businessResultAddBatchNumbers);
                }
            }
        }

        /// <summary>
        /// Replaces the links rather than diffing them. All current links of these lines are
        /// deleted, then SupplyBatchNumberIds is inserted again, so a line with a null or empty
        /// list ends up with no links.
        /// </summary>
        private static void UpdateBatchNumbers(ItemSupplyEntryCollection itemSupplyEntries, ConnectBase connect, BusinessResult businessResult)
        {
            {
                DeleteBatchNumbersFromLines(new HashSet<Guid>(itemSupplyEntries.Select(item => item.Id)), connect, businessResult);
                // Re-adding runs only if the delete succeeded, so a failed delete never doubles
                // the existing links.
                if (businessResult.IsSuccess)
                {
                    AddBatchNumbers(itemSupplyEntries, connect, businessResult);
                }
            }
        }

        /// <summary>
        /// Deletes the batch links of every line that belongs to the given supply entries, found
        /// through an inner join to PV.ItemSupplyEntry in the current domain. An empty list sends
        /// no command.
        /// </summary>
        private static void DeleteBatchNumbersFromEntries(List<Guid> supplyEntryIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!supplyEntryIds.Any())
            {
                // nothing to do
            }
            else
            {
                using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
                {

                    const string cmdText =
                            @"DELETE PV.ItemSupplyEntry_SupplyBatchNumber
                                    FROM PV.ItemSupplyEntry_SupplyBatchNumber ISESBN
                                    INNER JOIN PV.ItemSupplyEntry ISE ON (ISESBN.ItemSupplyEntryId = ISE.Id AND ISESBN.DomainId = ISE.DomainId)
                                    WHERE ISE.SupplyEntryId IN (Select Id FROM @SupplyEntryIds) AND ISE.DomainId = @DomainId;";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyEntryIds", supplyEntryIds));

                        using (cmd.ExecuteNonQuery())
                        {

                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes links straight from the link table by ItemSupplyEntryId. Because there is no
        /// join, it works whether or not the lines themselves still exist. An empty set sends no
        /// command.
        /// </summary>
        private static void DeleteBatchNumbersFromLines(HashSet<Guid> itemSupplyEntryIds, ConnectBase connect, BusinessResult businessResult)
        {
            if (!itemSupplyEntryIds.Any())
            {
                // nothing to do
            }
            else
            {
                using (DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry> session = new DataAccessSession<SqlDataExceptionHandlerItemSupplyEntry>(connect, businessResult))
                {

                    const string cmdText =
                            @"DELETE PV.ItemSupplyEntry_SupplyBatchNumber
                                    FROM PV.ItemSupplyEntry_SupplyBatchNumber ISESBN
                                    WHERE ISESBN.ItemSupplyEntryId IN (Select Id FROM @ItemSupplyEntryIds) AND ISESBN.DomainId = @DomainId;";

                    using (DataAccessCommand cmd = session.CreateSqlCommand(cmdText))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ItemSupplyEntryIds", itemSupplyEntryIds));

                        using (cmd.ExecuteNonQuery())
                        {

                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
    }
}
