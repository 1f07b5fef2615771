namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <summary>
	/// Type de formulaire de facturation de récolte
	/// </summary>
	public enum HarvestInvoiceFormKind
	{
		/// <summary>
		/// Undefined is 0, which is also the value of an unset field.
		/// </summary>
		Undefined = 0,
		StockedAndDelivered = 1,
		PickingAndAutoConsumption = 2
	}
}
