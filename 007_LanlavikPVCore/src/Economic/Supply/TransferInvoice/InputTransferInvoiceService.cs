/*
 * Handles adding, updating, deleting, loading and moving transfer invoices to another harvest year
 * by passing the work to TransferInvoiceDAL, with a new DAL created on each call. Add and Update
 * first run TransferInvoiceRuleService.Check and reach the database only when that check succeeds.
 * Delete and MoveToAnotherHarvestYear skip the rule check and return the DAL's own result. The
 * load methods give their result object to the DAL, so data-access violations end up on the same
 * result that carries the loaded list.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using System;
    using System.Collections.Generic;

    using Lanlavik.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
    using Lanlavik.ServiceModel;

    public class InputTransferInvoiceService : ServiceBase, IInputTransferInvoiceService
    {
        public BusinessResult Add(IEnumerable<TransferInvoice> tis)
        {
            // The DAL is created only after this check passes, so invalid invoices return their
            // rule violations without any write being attempted.
            var businessResult = TransferInvoiceRuleService.Check(tis);

            if (businessResult.IsSuccess)
            {
                var transferInvoiceDal = new TransferInvoiceDAL();
                transferInvoiceDal.Add(tis);
                // DAL violations are merged into the rule-check result, so the caller gets one
                // result covering both validation and persistence.
                businessResult.Merge(transferInvoiceDal.BR);
            }

            return businessResult;
        }

        public BusinessResult Delete(IEnumerable<Guid> tiIds)
        {
            var transferInvoiceDal = new TransferInvoiceDAL();
            transferInvoiceDal.Delete(tiIds);

            return transferInvoiceDal.BR;
        }

        public BusinessResult<List<TransferInvoice>> Load(IEnumerable<Guid> farmIds, Guid? harvestYearId)
        {
            var businessResult = new BusinessResult<List<TransferInvoice>>();

            // Giving BR to the DAL before loading makes it record its violations directly on the
            // result that is returned.
            var dal = new TransferInvoiceDAL() { BR = businessResult };
            var entities = dal.Load(farmIds, harvestYearId, FilterInfoLevels.Full);

            // Value is set whatever the DAL reported, so callers should check the success flag and
            // not rely on the list alone.
            businessResult.Value = entities;

            return businessResult;
        }

        /// <summary>
        /// Charge les invoices de transfert à partir de leur ID.
        /// </summary>
        /// <param name="ids">Identifiant(s) des invoices de transfert.</param>
        /// <returns>Invoice(s) de transfert.</returns>
        public BusinessResult<List<TransferInvoice>> LoadByIds(IEnumerable<Guid> ids)
        {
            var businessResult = new BusinessResult<List<TransferInvoice>>();

            var dal = new TransferInvoiceDAL { BR = businessResult };
            var entities = dal.LoadByIds(ids);

            businessResult.Value = entities;

            return businessResult;
        }

        public BusinessResult MoveToAnotherHarvestYear(List<TransferInvoice> transferInvoices, Guid harvestYearId)
        {
            var transferInvoiceDal = new TransferInvoiceDAL();
            transferInvoiceDal.MoveToAnotherHarvestYear(transferInvoices, harvestYearId);

            return transferInvoiceDal.BR;
        }

        public BusinessResult Update(IEnumerable<TransferInvoice> tis)
        {
            // Same order as Add: rule check first, then the write only on success, then the DAL
            // result merged in.
            var businessResult = TransferInvoiceRuleService.Check(tis);

            if (businessResult.IsSuccess)
            {
                var transferInvoiceDal = new TransferInvoiceDAL();
                transferInvoiceDal.Update(tis);
                businessResult.Merge(transferInvoiceDal.BR);
            }

            return businessResult;
        }
    }
}
