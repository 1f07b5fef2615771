#pragma warning disable

namespace Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice
{
	/// <summary>Vue racine HarvestInvoiceV associée à la racine Lanlavik.PV.Common.Economic.Harvest.HarvestInvoiceDescription.</summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed.")]
    public class HarvestInvoiceV
	{
		/// <summary>Identifiant de la description
		/// qui servira de clé pour la transaction</summary>
		[Data.KeyAttribute]
        public System.Guid Id { get; set; }

		/// <summary>Description de la facture attachée</summary>
		public Common.Economic.Harvest.HarvestInvoiceDescription Description { get; set; }

		/// <summary>Liste des lignes de descentes en stock de la facture</summary>
		public System.Collections.Generic.List<StockHarvestInvoiceLine> StockHarvestInvoiceLines { get; set; }

		/// <summary>Liste des lignes des mouvements de récoltes de la facture</summary>
		public System.Collections.Generic.List<DeliveryHarvestInvoiceLine> DeliveryHarvestInvoiceLines { get; set; }
	}
}
