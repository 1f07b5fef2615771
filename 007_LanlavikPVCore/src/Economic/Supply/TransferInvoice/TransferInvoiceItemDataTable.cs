/*
 * Builds the table-valued parameter that TransferInvoiceItemDAL.Add inserts into
 * PV.TransferInvoiceItem, with one row per transfer invoice line. Get returns null when no entries
 * are supplied. Otherwise Create lays out the columns and Populate flattens the dictionary,
 * writing each list's key as TransferInvoiceId and the shared DomainId on every row. Quantity and
 * price are converted through UnitConversions before they are stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice;

/// <summary>
/// Classe pour alimenter la DataTable envoyée à la procédure stockée de création/modification
/// </summary>
public sealed class TransferInvoiceItemDataTable
{
    #region Propriétés publiques

    /// <summary>
    /// Liste des lignes de transfert de facture dont il faut remplir la <see cref="DataTable"/>
    /// </summary>
    public Dictionary<Guid, List<TransferInvoiceItem>> TransferInvoiceItems { get; set; }

    /// <summary>
    /// Dictionnaire des conversions d'unité
    /// </summary>
    public Dictionary<Guid, decimal> UnitConversions { get; set; }

    /// <summary>
    /// Id du domaine
    /// </summary>
    public int DomainId { get; set; }
    #endregion

    #region Méthodes publiques

    /// <summary>
    /// Retour de la <see cref="DataTable"/>
    /// </summary>
    /// <returns></returns>
    public DataTable Get()
    {
        DataTable dt = null;

        // A dictionary whose lists are all null or empty still produces a table, just one with no
        // rows.
        if (TransferInvoiceItems != null && TransferInvoiceItems.Count > 0)
        {
            dt = Create();
            Populate(dt);
        }

        return dt;
    }
    #endregion

    #region Méthodes privées

    /// <summary>
    /// Création de la <see cref="DataTable"/>
    /// </summary>
    /// <returns></returns>
    private static DataTable Create()
    {
        // The invariant locale keeps the table's culture-sensitive behaviour independent of the
        // current thread culture. The column names must be the ones AddQuery selects.
        return new DataTable
        {
            Locale = CultureInfo.InvariantCulture,
            Columns =
            {
                { "Id", typeof(Guid) },
                { "DomainId", typeof(int) },
                { "TransferInvoiceId", typeof(Guid) },
                { "SupplyId", typeof(Guid) },
                { "UnitId", typeof(Guid) },
                { "Quantity", typeof(decimal) },
                { "Price", typeof(decimal) },
                { "SupplyOrder", typeof(short) }
            }
        };
    }

    private void Populate(DataTable dt)
    {
        foreach (var transferInvoiceItemList in TransferInvoiceItems)
        {
            // An invoice whose list is null contributes no rows instead of throwing.
            if (transferInvoiceItemList.Value is null)
            {
                continue;
            }

            foreach (var transferInvoiceItem in transferInvoiceItemList.Value)
            {
                var dr = dt.NewRow();
                dr["Id"] = transferInvoiceItem.Id;
                dr["DomainId"] = DomainId;
                dr["TransferInvoiceId"] = transferInvoiceItemList.Key;
                dr["SupplyId"] = transferInvoiceItem.SupplyId;
                dr["UnitId"] = transferInvoiceItem.UnitId;
                // Quantity is converted to the reference unit and Price from it, the reverse of
                // what ReadTransferInvoiceItem does when the line is read back.
                dr["Quantity"] = CommonUnitRuleDalService.ConvertToReferenceUnit(transferInvoiceItem.UnitId, transferInvoiceItem.Quantity, UnitConversions);

                if (transferInvoiceItem.Price.HasValue)
                {
                    dr["Price"] = CommonUnitRuleDalService.ConvertFromReferenceUnit(transferInvoiceItem.UnitId, transferInvoiceItem.Price, UnitConversions);
                }
                else
                {
                    // A missing price is written as DBNull.Value, because a DataRow cell holds
                    // DBNull rather than a C# null.
                    dr["Price"] = DBNull.Value;
                }

                dr["SupplyOrder"] = transferInvoiceItem.SupplyOrder;
                dt.Rows.Add(dr);
            }
        }
    }
    #endregion
}
