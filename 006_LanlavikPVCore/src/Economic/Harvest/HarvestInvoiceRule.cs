using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Defaults and required-field checks for harvest invoices.
	/// </summary>
	public static class HarvestInvoiceRule
	{
		/// <summary>
		/// Initialise l'objet facture de récolte avec les valeurs par défaut
		/// </summary>
		/// <param name="invoice">La facture</param>
		/// <param name="thirdId">Le tiers utilisé par défaut</param>
		/// <param name="kind">Le type</param>
		/// <param name="defaultFilter">Le filtre par défaut</param>
		public static void InitializeDefaultValues(HarvestInvoice invoice, Guid? thirdId, HarvestInvoiceKind kind, DefaultFilterSettings defaultFilter)
		{
			ParameterHelper.CheckNullParameter(invoice, nameof(invoice));

			invoice.Id = Guid.NewGuid();
			invoice.Description = new HarvestInvoiceDescription();
			invoice.Description.Date = DateTime.Today;
			// defaultFilter is not null-checked, so a null value throws on this line.
			invoice.Description.HarvestYearId = defaultFilter.HarvestYearId;
			invoice.Description.FarmId = DefaultFilterSettingsHelper.GetDefaultFarmId(defaultFilter);
			// None is replaced by Standard, so a new invoice always passes the kind check in
			// CheckRequiredFields.
			invoice.Description.HarvestInvoiceKindId = kind == HarvestInvoiceKind.None ? HarvestInvoiceKind.Standard : kind;
			// As for supply entries, a third party is kept only when a default farm was found.
			if (invoice.Description.FarmId == Guid.Empty)
				thirdId = null;
			invoice.Description.ThirdId = thirdId;
			invoice.Lines = new HarvestInvoiceLineCollection();
		}

		/// <summary>
		/// Vérification des champs obligatoires d'une facture de récolte
		/// </summary>
		/// <param name="harvestInvoiceDescription">Les informations de l'entête de la facture</param>
		/// <returns>Les erreurs</returns>
		public static BusinessResult CheckRequiredFields(HarvestInvoiceDescription harvestInvoiceDescription)
		{
			var businessResult = new BusinessResult();

			// No null check: a null harvestInvoiceDescription throws on this line.
			if (GuidHelper.IsNullOrEmpty(harvestInvoiceDescription.FarmId))
			{
				businessResult.AddError(() => harvestInvoiceDescription.FarmId, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceFarmRequiredError");
			}

			// Date equal to DateTime.MinValue is treated as not entered.
			if (DateHelper.IsEqualTo(harvestInvoiceDescription.Date, DateTime.MinValue))
			{
				businessResult.AddError(() => harvestInvoiceDescription.Date, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceDateRequiredError");
			}

			if (harvestInvoiceDescription.HarvestInvoiceKindId == HarvestInvoiceKind.None)
			{
				businessResult.AddError(() => harvestInvoiceDescription.HarvestInvoiceKindId, BusinessErrorKindsPV.FieldRef.Required, "Core.Economic.Harvest.InputHarvestInvoiceForm.HarvestInvoiceKindRequiredError");
			}

			return businessResult;
		}
	}
}
