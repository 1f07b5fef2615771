using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice;

/// <summary>
/// Classe pour alimenter la DataTable envoyée à la procédure stockée de création/modification
/// </summary>
public sealed class TransferInvoiceDataTable
{
    #region Propriétés publiques

    /// <summary>
    /// Liste des transferts de facture dont il faut remplir la <see cref="DataTable"/>
    /// </summary>
    public IEnumerable<Common.Economic.Supply.TransferInvoice.TransferInvoice> TransferInvoices { get; set; }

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
        // Returns null rather than an empty table when there is nothing to send, so callers must
        // handle null before passing it as a table-valued parameter.
        DataTable dt = null;

        if (TransferInvoices != null && TransferInvoices.Any())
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
        // The column order and types are meant to match the database table type that receives the
        // rows; changing one side alone breaks the bulk call.
        return new DataTable
        {
            Locale = CultureInfo.InvariantCulture,
            Columns =
            {
                { "Id", typeof(Guid) },
                { "DomainId", typeof(int) },
                { "HarvestYearId", typeof(Guid) },
                { "SourceFarmId", typeof(Guid) },
                { "DestinationFarmId", typeof(Guid) },
                { "InvoiceDate", typeof(DateTime) },
                { "Comment", typeof(string) }
            }
        };
    }

    /// <summary>
    /// Every row gets the same DomainId from this instance, whatever domain the invoice itself
    /// belongs to.
    /// </summary>
    private void Populate(DataTable dt)
    {
        foreach (var transferInvoice in TransferInvoices)
        {
            var dr = dt.NewRow();
            dr["Id"] = transferInvoice.Id;
            dr["DomainId"] = DomainId;
            // The column is declared "HarvestYearId"; DataTable column lookup by name falls back
            // to a case-insensitive match, so this still resolves to it.
            dr["HarvestYearid"] = transferInvoice.HarvestYearId;
            dr["SourceFarmId"] = transferInvoice.SourceFarmId;
            dr["DestinationFarmId"] = transferInvoice.DestinationFarmId;
            dr["InvoiceDate"] = transferInvoice.InvoiceDate;
            dr["Comment"] = transferInvoice.Comment;
            dt.Rows.Add(dr);
        }
    }
    #endregion
}
