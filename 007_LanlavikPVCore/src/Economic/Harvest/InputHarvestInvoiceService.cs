/*
 * Front-end service for harvest invoices that reports each outcome through a BusinessResult. Add
 * and Update first run HarvestInvoiceRuleService.CheckHarvestInvoices and reach the data layer
 * only if that check leaves the result successful. Delete and the loaders call
 * HarvestInvoiceDalService directly. LoadCharacteristicsFromMovements is the one method that opens
 * and manages its own data-access session.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Implements the <see cref="IInputHarvestInvoiceService"/>
	/// </summary>
	public class InputHarvestInvoiceService : ServiceBase, IInputHarvestInvoiceService
	{
		/// <inheritdoc />
		public BusinessResult Add(HarvestInvoiceCollection harvestInvoices)
		{
			BusinessResult res = new BusinessResult();
			// The same res collects rule failures here and data-layer errors below, so the caller
			// sees both kinds in one object.
			HarvestInvoiceRuleService.CheckHarvestInvoices(harvestInvoices, null, res);
			if (!res.IsSuccess)
			{
				return res;
			}
			// Reached only for a collection that passed the checks; a failing one is returned
			// above before anything is written.
			HarvestInvoiceDalService.Add(harvestInvoices, null, res);
			return res;
		}

		/// <inheritdoc />
		public BusinessResult Delete(List<Guid> harvestInvoiceIds)
		{
			BusinessResult res = new BusinessResult();
			// No rule check runs before deletion, unlike Add and Update.
			HarvestInvoiceDalService.Delete(harvestInvoiceIds, null, res);
			return res;
		}

		/// <inheritdoc />
		public BusinessResult<List<Guid>> GetHarvestIds(List<Guid> invoiceIds)
		{
			return HarvestInvoiceDalService.GetHarvestIds(invoiceIds, null);
		}

		/// <inheritdoc />
		public BusinessResult<HarvestInvoiceCollection> Load(HarvestInvoiceFilter filter)
		{
			BusinessResult<HarvestInvoiceCollection> res = new BusinessResult<HarvestInvoiceCollection>();
			HarvestInvoiceDalService.Load(filter, res);
			return res;
		}

		/// <inheritdoc />
		public BusinessResult<HarvestInvoiceCollection> LoadByIds(IList<Guid> invoiceIds)
		{
			BusinessResult<HarvestInvoiceCollection> res = new BusinessResult<HarvestInvoiceCollection>();
			HarvestInvoiceDalService.Load(invoiceIds, res);
			return res;
		}

		/// <inheritdoc />
		public BusinessResult Update(HarvestInvoiceCollection harvestInvoices)
		{
			BusinessResult res = new BusinessResult();
			// Same validation as Add, so an invoice rejected on insert is also rejected on update.
			HarvestInvoiceRuleService.CheckHarvestInvoices(harvestInvoices, null, res);
			if (!res.IsSuccess)
			{
				return res;
			}
			HarvestInvoiceDalService.Update(harvestInvoices, res);
			return res;
		}

		/// <inheritdoc />
		public BusinessResult<Dictionary<Guid, List<MovementCharacteristic>>> LoadCharacteristicsFromMovements(IList<Guid> movementIds)
		{
			BusinessResult<Dictionary<Guid, List<MovementCharacteristic>>> res = new BusinessResult<Dictionary<Guid, List<MovementCharacteristic>>>();
			// The session is bound to res, and its connection is handed to the DAL service below
			// so the load runs inside this session.
			using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>(null, res))
			{
				CharacteristicDalService characteristicDalService = new CharacteristicDalService();
				// The DAL service reports errors into res rather than returning them, which is why
				// IsSuccess is tested after the load.
				characteristicDalService.BR = res;
				characteristicDalService.Connect = session.Connection;
				res.Value = characteristicDalService.LoadFromMovements(movementIds);
				if (res.IsSuccess)
				{
					// Complete is called only on success; on failure the session is disposed at
					// the end of the using block without it.
					session.Complete();
				}
			}
			return res;
		}
	}
}
