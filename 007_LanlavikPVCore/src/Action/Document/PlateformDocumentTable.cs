using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.Document;

namespace Lanlavik.PV.Core.Action.Document
{
  /// <summary>
  /// Cette classe gère la table des documents des plateformes.
  /// </summary>
  public static class PlateformDocumentTable
  {
    /// <summary>
    /// Crée et retourne une table des documents des plateformes.
    /// </summary>
    /// <returns>Une table des documents des plateformes.</returns>
    public static DataTable Create()
    {
      // Disposed in the catch below if column setup fails, so a half-built table is never returned
      // or left undisposed.
      DataTable dataTable = new DataTable();

      try
      {
        // Invariant locale keeps string comparison, sorting and filter expressions on this table
        // independent of the server culture.
        dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
        dataTable.Columns.Add("Id", typeof(System.Guid));
        dataTable.Columns.Add("PlateformId", typeof(string));
        dataTable.Columns.Add("Name", typeof(string));
        dataTable.Columns.Add("UtcDate", typeof(System.DateTime));
        dataTable.Columns.Add("Size", typeof(long));
        dataTable.Columns.Add("LastModificationUtcDate", typeof(System.DateTime));
      }
      catch
      {
        // Releases the partly built table before rethrowing the original exception unchanged.
        dataTable.Dispose();
        throw;
      }

      return dataTable;
    }

    /// <summary>
    /// Inserts each document into the data table.
    /// </summary>
    /// <param name="tbl">The data table to insert the documents.</param>
    /// <param name="domainId">The domain identifier.</param>
    /// <param name="documents">The documents.</param>
    public static void Insert(DataTable tbl, int domainId, IEnumerable<Common.Document.Document> documents)
    {
      foreach (Common.Document.Document document in documents)
      {
        // Column names must match those added in Create; a missing column makes the row indexer
        // throw.
        DataRow dataRow = tbl.NewRow();
        dataRow["Id"] = document.Id;
        dataRow["PlateformId"] = document.PlateformId;
        dataRow["Name"] = document.Name;
        dataRow["UtcDate"] = document.UtcDate;
        dataRow["Size"] = document.Size;
        // Stamped with the current UTC time at insertion rather than taken from the document.
        dataRow["LastModificationUtcDate"] = System.DateTime.UtcNow;

        tbl.Rows.Add(dataRow);
      }
    }
  }
}
