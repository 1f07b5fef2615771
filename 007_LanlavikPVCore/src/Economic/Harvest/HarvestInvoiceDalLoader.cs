/*
 * Loads harvest invoices from the database with their lines, each line's optional destination and
 * the characteristics of the harvest movement behind each line. There are three entry paths: by
 * filter or by id list, a sync batch of added or updated invoices, and a sync batch of deleted
 * invoice ids. Each path builds a query with HarvestInvoiceQueryBuilder and runs it in a
 * DataAccessSession that reports errors into the caller's BusinessResult. The BusinessResult's
 * Value is the one collection shared by all steps: invoices are read first, then LoadLines
 * attaches lines on the same connection, then LoadCharacteristics fills in movement
 * characteristics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public static class HarvestInvoiceDalLoader
    {
        /// <summary>
        /// Filter-based entry point with no id restriction; delegates to the shared overload with a
        /// null id list.
        /// </summary>
        internal static void Load(HarvestInvoiceFilter filter, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            Load(filter, null, businessResult);
        }

        /// <summary>
        /// Id-based entry point with no filter; delegates to the shared overload with a null
        /// filter.
        /// </summary>
        internal static void Load(IList<Guid> invoiceIds, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            Load(null, invoiceIds, businessResult);
        }

        /// <summary>
        /// Either filter or invoiceIds may be null, because SetFilter skips whichever is missing.
        /// Value is replaced with a new collection before any query runs, so callers get a
        /// collection, possibly empty or partial, even when reading fails.
        /// </summary>
        private static void Load(HarvestInvoiceFilter filter, IList<Guid> invoiceIds, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            businessResult.Value = new HarvestInvoiceCollection();

            var queryBuilder = new HarvestInvoiceQueryBuilder();
            // Filter and fields must be set before Build, since Build produces the Query text and
            // parameters that the next steps read.
            SetFilter(queryBuilder, filter, invoiceIds);
            SetFields(queryBuilder);
            queryBuilder.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult: businessResult))
            {
                using (var command = session.CreateSqlCommand(queryBuilder.Query))
                {
                    // Parameters are copied only after Build, once the builder has produced them.
                    queryBuilder.CopyParams(command.Parameters);

                    using (var dataReader = command.ExecuteReader())
                    {
                        // False means ids are read directly from the Id column rather than through
                        // the sync id reader.
                        ReadHarvestInvoice(dataReader, businessResult.Value, false);
                    }

                    // Lines are fetched only when the invoice headers were read without error,
                    // since LoadLines keys its query on the loaded invoice ids.
                    if (businessResult.IsSuccess)
                    {
                        // Passing the command's connection makes the line and characteristic reads
                        // run on the same connection as the header read.
                        LoadLines(command.Connection, businessResult);
                    }

                    if (businessResult.IsSuccess)
                    {
                        // The session is completed only when every step succeeded; on failure it
                        // is disposed without Complete.
                        session.Complete();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Sync variant for added or updated invoices: invoice ids are read through the sync
        /// service, and the last id of the batch is saved before lines are loaded.
        /// </summary>
        internal static void LoadSyncAddedOrUpdated(SyncFilter filter, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            businessResult.Value = new HarvestInvoiceCollection();

            var queryBuilder = new HarvestInvoiceQueryBuilder();
            // The prefix is set before Build so that it applies to the query being generated.
            queryBuilder.KeywordsPrefix = "@";

            SetFilter(queryBuilder, filter);
            SetFields(queryBuilder);
            queryBuilder.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult: businessResult))
            {
                using (var command = session.CreateSqlCommand(queryBuilder.Query))
                {
                    // The threshold is read on this session's connection, and the same value goes
                    // to both CompleteQuery and SaveLastEntityId.
                    int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Default, session.Connection as Connect, businessResult);

                    queryBuilder.CopyParams(command.Parameters);
                    // CompleteQuery receives the command after its parameters are in place,
                    // together with the invoice table name and its key column.
                    SqlQueryService.CompleteQuery(command, "PV.HarvestInvoice", "Id", thresholdValue);

                    using (var dataReader = command.ExecuteReader())
                    {
                        ReadHarvestInvoice(dataReader, businessResult.Value, true);
                    }

                    if (businessResult.IsSuccess)
                    {
                        // SaveLastEntityId runs before LoadLines, on the invoices just read, using
                        // the same threshold as the query.
                        Common.Sync.SyncSqlQueryService.SaveLastEntityId(businessResult.Value, item => item.Id, thresholdValue);
                        LoadLines(command.Connection, businessResult);
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Sync variant for deleted invoices: each resulting HarvestInvoice carries only its Id,
        /// with no description, lines or characteristics.
        /// </summary>
        internal static void LoadSyncDeleted(SyncFilter filter, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            businessResult.Value = new HarvestInvoiceCollection();

            var queryBuilder = new HarvestInvoiceQueryBuilder();
            queryBuilder.KeywordsPrefix = "@";

            SetFilter(queryBuilder, filter);
            // Only the Id column is selected here, in place of SetFields, because
            // ReadHarvestInvoice is not used on this path.
            queryBuilder.Fields.Add("PV.HarvestInvoice.Id");
            queryBuilder.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult: businessResult))
            {
                using (var command = session.CreateSqlCommand(queryBuilder.Query))
                {
                    int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Default, session.Connection as Connect, businessResult);

                    queryBuilder.CopyParams(command.Parameters);
                    SqlQueryService.CompleteQuery(command, "PV.HarvestInvoice", "Id", thresholdValue);

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            businessResult.Value.Add(new HarvestInvoice()
                            {
                                Id = Common.Sync.SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id")
                            });
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        // The last id of this batch is saved only when the batch was read.
                        Common.Sync.SyncSqlQueryService.SaveLastEntityId(businessResult.Value, item => item.Id, thresholdValue);
                        session.Complete();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches the lines of all loaded invoices in one query, passing their ids as a
        /// table-valued parameter and restricting rows to the current domain. The inner joins to
        /// harvest movement, harvest and unit drop any line without a matching row in those tables.
        /// The left join keeps lines that have no destination, leaving the destination columns
        /// null.
        /// </summary>
        private static void LoadLines(ConnectBase connection, BusinessResult<HarvestInvoiceCollection> businessResult)
        {
            const string query = @"
SELECT
    PV.HarvestInvoiceLine.Id,
    PV.HarvestInvoiceLine.DomainId,
    PV.HarvestInvoiceLine.HarvestMovementId,
    PV.HarvestInvoiceLine.HarvestInvoiceId,
    PV.HarvestInvoiceLine.Quantity,
    PV.HarvestInvoiceLine.Price,
    PV.HarvestInvoiceLine.SortedOrder,
    PV.HarvestInvoiceLineDestination.SupplyId AS DstSupplyId,
    PV.HarvestInvoiceLineDestination.UnitId AS DstUnitId,
    PV.HarvestInvoiceLineDestination.Quantity AS DstQuantity,
    PV.HarvestInvoiceLineDestination.FarmId AS DstFarmId,
    U.Conversion
FROM PV.HarvestInvoiceLine
    INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (PV.HarvestInvoiceLine.HarvestMovementId = ASHM.Id AND PV.HarvestInvoiceLine.DomainId = ASHM.DomainId)
        INNER JOIN PV.ActionSupport_Harvest ASH ON (ASHM.SupportId = ASH.SupportId AND ASHM.ActionId = ASH.ActionId AND ASHM.HarvestId = ASH.HarvestId AND ASHM.DomainId = ASH.DomainId)
            INNER JOIN PV.Unit U ON (ASH.UnitId = U.Id)
    LEFT OUTER JOIN PV.HarvestInvoiceLineDestination ON PV.HarvestInvoiceLineDestination.DomainId = PV.HarvestInvoiceLine.DomainId AND PV.HarvestInvoiceLineDestination.HarvestInvoiceLineId = PV.HarvestInvoiceLine.Id
WHERE
    PV.HarvestInvoiceLine.HarvestInvoiceId IN (SELECT Id FROM @HarvestInvoiceIds)
    AND PV.HarvestInvoiceLine.DomainId = @DomainId;";

            // The session wraps the connection passed in, so this read shares the caller's
            // connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connection, businessResult: businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // Every invoice gets an empty Lines collection first, so an invoice with no
                    // rows ends up with an empty collection instead of null, and
                    // LoadCharacteristics can iterate over it.
                    foreach (var invoice in businessResult.Value)
                    {
                        invoice.Lines = new HarvestInvoiceLineCollection();
                    }

                    // If no invoices were loaded, the table parameter is empty and the query
                    // returns no rows.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestInvoiceIds", businessResult.Value.Select(item => item.Id)));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var line = new HarvestInvoiceLine();
                            line.Id = dataReader.GetValue<Guid>("Id");
                            line.HarvestMovementId = dataReader.GetValue<Guid>("HarvestMovementId");
                            var harvestInvoiceId = dataReader.GetValue<Guid>("HarvestInvoiceId");
                            line.Quantity = dataReader.GetNullableValue<decimal>("Quantity");
                            line.Price = dataReader.GetNullableValue<decimal>("Price");
                            line.Order = dataReader.GetValue<int>("SortedOrder");
                            // Conversion comes from the unit joined through the line's harvest,
                            // not from the line itself.
                            line.Conversion = dataReader.GetValue<decimal>("Conversion");

                            var dstSupplyId = dataReader.GetNullableValue<Guid>("DstSupplyId");
                            // A null DstSupplyId marks a line with no destination row from the
                            // left join, and Destination is then left unset.
                            if (dstSupplyId.HasValue)
                            {
                                var destination = new HarvestInvoiceLineDestination();
                                destination.SupplyId = dstSupplyId.Value;
                                destination.FarmId = dataReader.GetValue<Guid>("DstFarmId");
                                destination.Quantity = dataReader.GetNullableValue<decimal>("DstQuantity");
                                destination.UnitId = dataReader.GetValue<Guid>("DstUnitId");
                                line.Destination = destination;
                            }

                            // Each line is attached to its parent invoice by a linear search on
                            // Id. Lines are appended in reader order, so the cost grows with the
                            // number of invoices times the number of lines.
                            businessResult.Value
                                              .Find(item => GuidHelper.IsEqual(item.Id, harvestInvoiceId))
                                              .Lines.Add(line);
                        }
                    }

                    // Characteristics are read on the same connection, after all lines have been
                    // attached.
                    LoadCharacteristics(businessResult, session.Connection);

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Collects the distinct harvest movement ids of all lines, loads both the characteristic
        /// definitions and the characteristic values for those movements, and builds each line's
        /// characteristic list from them. It returns early on the first failed load. Lines whose
        /// movement has no definitions are left untouched.
        /// </summary>
        private static void LoadCharacteristics(BusinessResult<HarvestInvoiceCollection> businessResult, ConnectBase connection)
        {
            // Example: lines on movements A, A and B give {A, B}. The query is deferred and is
            // enumerated twice, once into the HashSet and once by LoadFromMovements.
            var harvestMovementIds = businessResult.Value.SelectMany(item => item.Lines).Select(line => line.HarvestMovementId).Distinct();

            var harvestMovementDalLoader = new Core.Action.HarvestMovementDalLoader(businessResult, connection);
            // The second argument is the negation of SqlQueryService.IsSynchronizing().
            var characteristicValuesByMovement = harvestMovementDalLoader.LoadCharacteristicValues(new HashSet<Guid>(harvestMovementIds), !SqlQueryService.IsSynchronizing());

            if (!businessResult.IsSuccess)
            {
                return;
            }

            var characteristicDalService = new Core.Characteristic.CharacteristicDalService { BR = businessResult, Connect = connection };
            var characteristics = characteristicDalService.LoadFromMovements(harvestMovementIds);

            if (!businessResult.IsSuccess)
            {
                return;
            }

            foreach (var invoice in businessResult.Value)
            {
                foreach (var line in invoice.Lines)
                {
                    if (characteristics.TryGetValue(line.HarvestMovementId, out var characts))
                    {
                        // A fresh list per line means two lines on the same movement each get
                        // their own MovementCharacteristic objects.
                        line.Characteristics = new();
                        // When no values exist for the movement, values is null and gotValues is
                        // false. AddCharacteristicsToLine then never reads the value list, so it
                        // never touches that null.
                        bool gotValues = false;
                        if (characteristicValuesByMovement.TryGetValue(line.HarvestMovementId, out var values))
                        {
                            gotValues = true;
                        }
                        AddCharacteristicsToLine(characts, gotValues, line, values);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one MovementCharacteristic per definition, in definition order, copying the
        /// definition's metadata and tagging it with the line's movement id. Value is set only when
        /// a value with the same characteristic id is found. Otherwise it keeps its default.
        /// </summary>
        private static void AddCharacteristicsToLine(List<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics,
                                                     bool gotValues,
                                                     HarvestInvoiceLine line,
                                                     List<CharacteristicValue> characteristicValues)
        {
            foreach (var characteristic in characteristics)
            {
                var moveCharacteristic = new MovementCharacteristic
                {
                    CharacteristicId = characteristic.Id,
                    DecimalNumber = characteristic.DecimalNumber,
                    IntegerNumber = characteristic.IntegerNumber,
                    Kind = characteristic.Kind,
                    MaxLength = characteristic.MaxLength,
                    MovementId = line.HarvestMovementId,
                    Name = characteristic.Name,
                    UnitName = characteristic.UnitName,
                    ItemLists = characteristic.ItemLists,
                    IsVisible = characteristic.IsVisible
                };

                if (gotValues)
                {
                    // If several values share a characteristic id, the first one in list order
                    // wins.
                    var foundValue = characteristicValues.FirstOrDefault(item => GuidHelper.IsEqual(item.CharacteristicId, characteristic.Id));
                    if (foundValue != null)
                    {
                        moveCharacteristic.Value = foundValue.Value;
                    }
                }

                line.Characteristics.Add(moveCharacteristic);
            }
        }

        /// <summary>
        /// Reads every row into a new invoice and its description. isInSync picks whether the id is
        /// read through the sync service or directly from the Id column. The column names read here
        /// must match those added in SetFields.
        /// </summary>
        private static void ReadHarvestInvoice(DataAccessReaderResult dataReader, HarvestInvoiceCollection invoices, bool isInSync)
        {
            while (dataReader.Read())
            {
                var invoice = new HarvestInvoice();
                if (isInSync)
                {
                    invoice.Id = Common.Sync.SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                }
                else
                {
                    invoice.Id = dataReader.GetValue<Guid>("Id");
                }

                invoice.Description = new HarvestInvoiceDescription();
                // ThirdId is read as nullable, while the year, farm and date columns are read as
                // required values.
                invoice.Description.ThirdId = dataReader.GetNullableValue<Guid>("ThirdId");
                invoice.Description.HarvestYearId = dataReader.GetValue<Guid>("HarvestYearId");
                // A C# cast from int to an enum does not check the value, so an integer with no
                // named HarvestInvoiceKind member still converts.
                invoice.Description.HarvestInvoiceKindId = (HarvestInvoiceKind)dataReader.GetValue<int>("HarvestInvoiceKindId");
                invoice.Description.FarmId = dataReader.GetValue<Guid>("FarmId");
                invoice.Description.Date = dataReader.GetValue<DateTime>("Date");
                invoice.Description.Code = dataReader.GetStringValue("Code");
                invoice.Description.Note = dataReader.GetStringValue("Note");

                invoices.Add(invoice);
            }
        }

        /// <summary>
        /// This column list feeds ReadHarvestInvoice. Adding or removing a column here needs the
        /// matching read change there.
        /// </summary>
        private static void SetFields(HarvestInvoiceQueryBuilder queryBuilder)
        {
            queryBuilder.Fields.Add("PV.HarvestInvoice.Id",
                                    "PV.HarvestInvoice.ThirdId",
                                    "PV.HarvestInvoice.HarvestYearId",
                                    "PV.HarvestInvoice.HarvestInvoiceKindId",
                                    "PV.HarvestInvoice.FarmId",
                                    "PV.HarvestInvoice.Date",
                                    "PV.HarvestInvoice.Code",
                                    "PV.HarvestInvoice.Note");
        }

        /// <summary>
        /// Copies only the criteria that are present onto the builder. Farm ids are copied when
        /// non-null, the harvest year when neither null nor empty, and invoice kinds when
        /// non-empty. An id list is applied in addition to any filter criteria.
        /// </summary>
        private static void SetFilter(HarvestInvoiceQueryBuilder queryBuilder, HarvestInvoiceFilter filter, IList<Guid> invoiceIds)
        {
            if (filter != null)
            {
                if (filter.DefaultFilterSettings.FarmIds != null)
                {
                    queryBuilder.FarmIds = filter.DefaultFilterSettings.FarmIds;
                }

                if (!GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
                {
                    // The single year id is wrapped in a one-element list, so year G becomes [G],
                    // because the builder takes a list of years.
                    queryBuilder.HarvestYearIds = filter.DefaultFilterSettings.HarvestYearId.Yield().ToList();
                }

                if (filter.HarvestInvoiceKinds.IsNotNullOrEmpty())
                {
                    queryBuilder.HarvestInvoiceKinds = filter.HarvestInvoiceKinds;
                }
            }

            if (invoiceIds != null)
            {
                queryBuilder.HarvestInvoiceIds = invoiceIds;
            }
        }

        /// <summary>
        /// Each sync criterion is copied only when its matching Have flag is set, leaving the
        /// builder's other properties as they were.
        /// </summary>
        private static void SetFilter(HarvestInvoiceQueryBuilder queryBuilder, SyncFilter filter)
        {
            if (filter.HaveFarmGroups)
            {
                queryBuilder.FarmGroupIds = filter.FarmGroupIds;
            }
            if (filter.HaveHarvestYearIds)
            {
                queryBuilder.HarvestYearIds = filter.HarvestYearIds;
            }
            if (filter.HaveIdsToLoad)
            {
                queryBuilder.HarvestInvoiceIds = filter.IdsToLoad;
            }
        }
    }
}
