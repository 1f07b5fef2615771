/*
 * Declares harvest invoice operations: bulk add, update and delete, loading by filter or by id
 * list, mapping invoice ids to harvest ids, and loading movement characteristics keyed by movement
 * id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Common.Economic.Harvest;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Contrat du service InputHarvestInvoiceService
    /// </summary>
    public interface IInputHarvestInvoiceService
    {
        BusinessResult Add(HarvestInvoiceCollection harvestInvoices);

        BusinessResult Delete(List<Guid> harvestInvoiceIds);

        BusinessResult<List<Guid>> GetHarvestIds(List<Guid> invoiceIds);

        BusinessResult<HarvestInvoiceCollection> Load(HarvestInvoiceFilter filter);

        BusinessResult<HarvestInvoiceCollection> LoadByIds(IList<Guid> invoiceIds);

        BusinessResult Update(HarvestInvoiceCollection harvestInvoices);

        /// <summary>
        /// Each movement Guid maps to its own list of characteristics.
        /// </summary>
        BusinessResult<Dictionary<Guid, List<MovementCharacteristic>>> LoadCharacteristicsFromMovements(IList<Guid> movementIds);
    }
}
