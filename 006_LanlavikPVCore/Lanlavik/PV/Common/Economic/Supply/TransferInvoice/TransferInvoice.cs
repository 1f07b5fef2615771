/*
 * Describes one transfer of supplies from a source farm to a destination farm for a harvest year,
 * with a date and a comment. Its items are kept in a list that stays null until it is set.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Supply.TransferInvoice
{
    /// <summary>An invoice transferring supplies from one farm to another.</summary>
    public class TransferInvoice
    {
        public Guid Id { get; set; }

        public DateTime InvoiceDate { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid SourceFarmId { get; set; }

        public Guid DestinationFarmId { get; set; }

        public List<TransferInvoiceItem> TransferInvoiceItems { get; set; }

        public string Comment { get; set; }
    }
}
