/*
 * Declares transfer invoice operations: add, update and delete over enumerables, loading by farm
 * ids with an optional harvest year or loading by ids, and moving a list to another harvest year.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using TransferInvoice = Lanlavik.PV.Common.Economic.Supply.TransferInvoice.TransferInvoice;

    /// <summary>Contract of InputTransferInvoiceService: its public methods.</summary>
    public interface IInputTransferInvoiceService
    {
        BusinessResult Add(IEnumerable<TransferInvoice> tis);

        BusinessResult Delete(IEnumerable<Guid> tiIds);

        /// <summary>
        /// harvestYearId is nullable, so a caller may pass null for it.
        /// </summary>
        BusinessResult<List<TransferInvoice>> Load(IEnumerable<Guid> farmIds, Guid? harvestYearId);

        BusinessResult<List<TransferInvoice>> LoadByIds(IEnumerable<Guid> ids);

        BusinessResult MoveToAnotherHarvestYear(List<TransferInvoice> transferInvoices, Guid harvestYearId);

        BusinessResult Update(IEnumerable<TransferInvoice> tis);
    }
}
