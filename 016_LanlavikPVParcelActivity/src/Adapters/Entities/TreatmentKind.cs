namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

	/// <summary>
	/// Treatment kind entity
	/// </summary>
	public sealed record TreatmentKind
	{
		/// <summary>
		/// Uid
		/// </summary>
		public required Guid Id { get; init; }
		/// <summary>
		/// Name/Label
		/// </summary>
		public required string Name { get; init; }
		/// <summary>
		/// Code
		/// </summary>
		public required string Code { get; init; }
	}
