using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
	using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;

	/// <summary>
	/// Defaults and required-field checks for transfer invoices and their lines.
	/// </summary>
	public static class TransferInvoiceRule
	{
		/// <summary>
		/// Initialise les valeurs par défaut d'une facture de transfert
		/// </summary>
		/// <param name="transferInvoice">La facture de transfert</param>
		/// <param name="harvestYearId">L'id de la campagne</param>
		/// <param name="farmIds">Eventuel(s) Id(s) de l'(des) exploitation(s) sélectionnée(s) dans l'application</param>
		public static void SetDefaultValues(TransferInvoice transferInvoice, Guid harvestYearId, List<Guid> farmIds)
		{
			// No null check: a null transferInvoice throws here.
			transferInvoice.Id = Guid.NewGuid();
			transferInvoice.InvoiceDate = DateTime.Today;
			transferInvoice.HarvestYearId = harvestYearId;
			transferInvoice.TransferInvoiceItems = new List<TransferInvoiceItem>();

			// A source farm is preset only when exactly one farm is selected; with none, several
			// or a null list it stays unset and is reported by CheckRequiredFields.
			if (farmIds?.Count == 1)
				transferInvoice.SourceFarmId = farmIds[0];
		}

		/// <summary>
		/// Initialise les valeurs par défaut d'une ligne sur une facture de transfert
		/// </summary>
		/// <param name="transferInvoiceItem">La ligne de la facture de transfert</param>
		public static void SetDefaultValues(TransferInvoiceItem transferInvoiceItem)
		{
			transferInvoiceItem.Id = Guid.NewGuid();
		}

		/// <summary>
		/// Vérification des champs obligatoires d'une facture de transfert
		/// </summary>
		/// <param name="transferInvoice">La facture de transfert à vérifier</param>
		/// <returns>Les erreurs</returns>
		public static BusinessResult CheckRequiredFields(TransferInvoice transferInvoice)
		{
			var businessResult = new BusinessResult();

			// Missing farms and date are reported with the NotExistError kind, not
			// FieldRef.Required as in the other rules.
			if (GuidHelper.IsNullOrEmpty(transferInvoice.DestinationFarmId))
				businessResult.AddError(() => transferInvoice.DestinationFarmId, BusinessErrorKindsPV.EntityRef.NotExistError, "Core.Economic.Supply.TransferInvoice.Message.RequiredDestinationFarm");

			if (GuidHelper.IsNullOrEmpty(transferInvoice.SourceFarmId))
				businessResult.AddError(() => transferInvoice.SourceFarmId, BusinessErrorKindsPV.EntityRef.NotExistError, "Core.Economic.Supply.TransferInvoice.Message.RequiredSourceFarm");

			// An unset date is default(DateTime), which is the same value as DateTime.MinValue.
			if (transferInvoice.InvoiceDate.Equals(default(DateTime)))
				businessResult.AddError(() => transferInvoice.InvoiceDate, BusinessErrorKindsPV.EntityRef.NotExistError, "Core.Economic.Supply.TransferInvoice.Message.RequiredInvoiceDate");

			return businessResult;
		}
	}
}
