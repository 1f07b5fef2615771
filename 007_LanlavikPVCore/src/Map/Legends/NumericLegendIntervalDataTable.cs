using System;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Legends
{
  /// <summary>
  /// Helper to manage NumericLegendInterval DataTable
  /// </summary>
  public static class NumericLegendIntervalDataTable
  {
    #region General Methods

    /// <summary>
    /// Create DataTable for ADO.NET
    /// </summary>
    /// <returns>
    /// an initialized DataTable with columns
    /// </returns>
    public static DataTable CreateNumericLegendInterval()
    {
      DataTable tbl = new DataTable();
      try
      {
        // Invariant culture keeps the Decimal bounds from being parsed or formatted with the
        // user's decimal separator.
        tbl.Locale = CultureInfo.InvariantCulture;
        // Column names and types must match what the database side expects; renaming one breaks
        // the bulk transfer.
        tbl.Columns.Add("AspectId", typeof (Guid));
        tbl.Columns.Add("NumericLegendId", typeof (Guid));
        tbl.Columns.Add("DomainId", typeof (Int32));
        tbl.Columns.Add("Max", typeof (Decimal));
        tbl.Columns.Add("Min", typeof (Decimal));
      }
      catch
      {
        // Dispose the half-built table before rethrowing so a failed column add does not leak it.
        tbl.Dispose();
        throw;
      }
      return tbl;
    }

    /// <summary>
    /// Insert NumericLegendInterval in table, set relation with numeric legend &amp; aspect
    /// </summary>
    /// <param name="tbl">table to fill</param>
    /// <param name="domainId">domain identifier</param>
    /// <param name="interval">interval to insert</param>
    /// <param name="numericLegendId">numeric legend identifier</param>
    public static void InsertNumericLegendInterval(DataTable tbl, Int32 domainId,
                                                   NumericLegendInterval interval,
                                                   Guid numericLegendId)
    {
      DataRow row = tbl.NewRow();
      // The interval's Aspect must be set, or this throws before any row is added.
      row["AspectId"] = interval.Aspect.Id;
      row["NumericLegendId"] = numericLegendId;
      row["DomainId"] = domainId;
      // A missing bound is stored as DBNull, so an open-ended interval (no Max or no Min) survives
      // the round trip instead of becoming zero.
      if (interval.Max != null)
      {
        row["Max"] = interval.Max.Value;
      }
      else
      {
        row["Max"] = DBNull.Value;
      }
      if (interval.Min != null)
      {
        row["Min"] = interval.Min.Value;
      }
      else
      {
        row["Min"] = DBNull.Value;
      }
      // The row is only attached after every column is filled, so a failure leaves the table
      // unchanged.
      tbl.Rows.Add(row);
    }

    #endregion
  }
}
