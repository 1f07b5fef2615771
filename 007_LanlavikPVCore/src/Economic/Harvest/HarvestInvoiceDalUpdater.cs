/*
 * Saves edited harvest invoices by loading their stored versions, diffing each invoice's lines by
 * Id into added, updated and deleted movements, rewriting the invoice header and reinitializing
 * harvest prices. Economic data and supply stock and price are then invalidated. Every step reuses
 * the connection of the session opened in Update and reports into the same BusinessResult. Any
 * failure returns early, so Complete is reached only when every step succeeded. Line changes lock
 * the invoice record in the sync context, and characteristic changes on kept lines, outside
 * synchronization, also lock the linked action records.
 */
namespace Lanlavik.PV.Core.Economic.Harvest;

using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Characteristic;

/// <summary>
/// Record update in detabase
/// </summary>
public static class HarvestInvoiceDalUpdater
{
  public static void Update(HarvestInvoiceCollection invoices, BusinessResult businessResult)
  {
    if (invoices.IsNullOrEmpty())
    {
      return;
    }

    // The outer session is created without a connection; its Connection is passed to every later
    // step, including the nested session in UpdateInvoice.
    using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(null, businessResult);
    var invoiceList = new BusinessResult<HarvestInvoiceCollection>();
    HarvestInvoiceDalService.Load(invoices.Select(item => item.Id).ToList(), invoiceList);
    businessResult.Merge(invoiceList);
    // ToDictionary throws on a duplicate Id, and the indexer at the line-diff call throws if an
    // edited invoice was not returned by Load.
    var invoiceDictionnary = invoiceList.Value.ToDictionary(item => item.Id);

    // The stored versions are invalidated before any write and the edited versions after, so both
    // the old and the new values of each invoice are covered.
    HarvestInvoiceDalService.InvalidateSupplyStockAndPrice(
      invoiceDictionnary.Values, dataAccessSession.Connection, businessResult);

    foreach (var invoice in invoices)
    {
      // * MOUVEMENTS
      UpdateLines(invoice, invoiceDictionnary[invoice.Id], dataAccessSession.Connection, businessResult);
      // Returning here skips Complete on the outer session, so nothing from this call is
      // completed.
      if (!businessResult.IsSuccess)
      {
        return;
      }

      // * FACTURE
      // Met à jour les données de la facture et l'exception handler pour le SDEH
      UpdateInvoice(invoice, dataAccessSession.Connection, businessResult);
      if (!businessResult.IsSuccess)
      {
        return;
      }

      // * PRIX
      HarvestInvoiceDalService.InitializeHarvestPrices(invoice, dataAccessSession.Connection, businessResult);
      if (!businessResult.IsSuccess)
      {
        return;
      }
    }

    // Invalider les données économiques
    HarvestInvoiceDalService.InvalidateEconomic(invoices.Select(item => item.Id), dataAccessSession.Connection, businessResult);
    HarvestInvoiceDalService.InvalidateSupplyStockAndPrice(invoices, dataAccessSession.Connection, businessResult);

    if (businessResult.IsSuccess)
    {
      dataAccessSession.Complete();
    }
  }

  private static void UpdateLines(
    HarvestInvoice invoice,
    HarvestInvoice oldInvoice,
    ConnectBase connection,
    BusinessResult businessResult)
  {
    // Lines are matched by Id, so a line whose Id is unchanged is treated as the same movement; a
    // duplicate Id throws.
    var lines = invoice.Lines.ToDictionary(item => item.Id);
    var oldLines = oldInvoice.Lines.ToDictionary(item => item.Id);

    // These three queries are deferred and are enumerated again at the lock check below; both
    // dictionaries are unchanged by then, so they yield the same lines.
    var added = lines.Where(item => !oldLines.ContainsKey(item.Key)).Select(dic => dic.Value);
    HarvestInvoiceLineDalService.Add(added, invoice.Id, invoice.Description.HarvestYearId, connection, businessResult);
    if (!businessResult.IsSuccess)
    {
      return;
    }

    // A line kept from the stored invoice is rewritten only when IsEqual reports a difference.
    var updated = lines.Where(item => oldLines.ContainsKey(item.Key) && !item.Value.IsEqual(oldLines[item.Key])).Select(dic => dic.Value);
    HarvestInvoiceLineDalService.Update(invoice.Id, updated, invoice.Description.HarvestYearId, connection, businessResult);
    if (!businessResult.IsSuccess)
    {
      return;
    }

    var deleted = oldLines.Where(item => !lines.ContainsKey(item.Key)).Select(dic => dic.Value);
    HarvestInvoiceLineDalService.Delete(deleted.Select(item => item.Id), connection, businessResult);
    if (!businessResult.IsSuccess)
    {
      return;
    }

    // Characteristic merging and action locking are skipped entirely while synchronizing.
    if (!SqlQueryService.IsSynchronizing())
    {
      var linesWithUpdatedCharacteristics = CompareHarvestInvoiceLineCharacteristics(lines, oldLines);

      if (linesWithUpdatedCharacteristics.Any())
      {
        CharacteristicDalService.MergeMovementCharacteristics(linesWithUpdatedCharacteristics, connection, businessResult);

        // Each action attached to an affected harvest movement is locked, so the characteristic
        // change is attributed to that action as well.
        var actionIdList = HarvestMovementDalService.GetActionFromHarvestMovementIds(linesWithUpdatedCharacteristics.Select(i => i.HarvestMovementId), connection, businessResult);
        if (actionIdList != null && actionIdList.Count > 0)
        {
          foreach (var actionId in actionIdList)
          {
            businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.PvAction, "PV.Action", new List<TableKeyColumn>()
            {
              new TableKeyColumn
              {
                Name = "Id",
                Value = actionId.ToString()
              }
            }, connection));
          }
        }
      }
    }

    // Only line changes lock the invoice here; a header-only change goes through the sync context
    // set in UpdateInvoice.
    if (added.Any() || updated.Any() || deleted.Any())
    {
      businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.HarvestInvoice, "PV.HarvestInvoice", new List<TableKeyColumn>()
      {
        new TableKeyColumn
        {
          Name = "Id",
          Value = invoice.Id.ToString()
        }
      }, connection));
    }
  }

  /// <summary>
  /// Only lines present in both versions are compared; added and deleted lines are handled by the
  /// Add and Delete calls.
  /// </summary>
  private static List<HarvestInvoiceLine> CompareHarvestInvoiceLineCharacteristics(Dictionary<Guid, HarvestInvoiceLine> lines, Dictionary<Guid, HarvestInvoiceLine> oldLines)
  {
    var linesWithUpdatedCharacteristics = new List<HarvestInvoiceLine>();
    foreach (var line in lines.Where(item => oldLines.ContainsKey(item.Key)))
    {
      oldLines.TryGetValue(line.Key, out var oldLine);
      // The null-forgiving operator holds because the filter above keeps only keys found in
      // oldLines.
      if (!HasEqualCharacteristics(line.Value.Characteristics, oldLine!.Characteristics))
      {
        linesWithUpdatedCharacteristics.Add(line.Value);
      }
    }

    return linesWithUpdatedCharacteristics;
  }

  /// <summary>
  /// Checks each characteristic of m against the one with the same CharacteristicId in o; a missing
  /// one is compared as null. Extra entries only in o are not visited, so m={A}, o={A,B} with equal
  /// A returns true. Duplicate CharacteristicIds throw.
  /// </summary>
  private static bool HasEqualCharacteristics(List<MovementCharacteristic> m, List<MovementCharacteristic> o)
  {
    var m2 = m.ToDictionary(i => i.CharacteristicId);
    var o2 = o.ToDictionary(i => i.CharacteristicId);
    foreach (var characteristic in m2)
    {
      o2.TryGetValue(characteristic.Key, out var oline);
      if (!MovementCharacteristic.Equals(characteristic.Value, oline))
      {
        return false;
      }
    }

    return true;
  }

  private static void UpdateInvoice(
    HarvestInvoice invoice,
    ConnectBase connection,
    BusinessResult businessResult)
  {
    if (invoice is null)
    {
      return;
    }

    // The DomainId condition limits the update to the current domain; the affected row count is
    // not checked.
    const string SqlUpdateHarvestInvoice = @"
UPDATE PV.HarvestInvoice
SET
    ThirdId = @ThirdId,
    HarvestYearId = @HarvestYearId,
    HarvestInvoiceKindId = @HarvestInvoiceKindId,
    FarmId = @FarmId,
    Date = @Date,
    Code = @Code,
    Note = @Note
WHERE
    PV.HarvestInvoice.Id = @Id
    AND PV.HarvestInvoice.DomainId = @DomainId;";

    // This nested session runs on the caller's connection and reports into the same
    // BusinessResult.
    using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerHarvestInvoice>(connection, businessResult);
    using var command = dataAccessSession.CreateSqlCommand(SqlUpdateHarvestInvoice);

    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", invoice.Description.ThirdId));
    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", invoice.Description.HarvestYearId));
    command.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestInvoiceKindId", (int)invoice.Description.HarvestInvoiceKindId));
    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", invoice.Description.FarmId));
    command.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", invoice.Description.Date));
    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", invoice.Description.Code, false));
    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Note", invoice.Description.Note, false));

    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", invoice.Id));
    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

    SyncSqlQueryService.UseContextInQuery(SyncConcept.HarvestInvoice, command);

    // init ExceptionHandler
    dataAccessSession.ExceptionHandler.Items = new List<HarvestInvoice> { invoice };

    command.ExecuteNonQuery();
    if (businessResult.IsSuccess)
    {
      dataAccessSession.Complete();
    }
  }
}
