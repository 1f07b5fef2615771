namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

	/// <summary>
	/// Phytosanitary product entity
	/// </summary>
	public sealed record Phyto
	{
		/// <summary>
		/// Uid
		/// </summary>
		public required Guid Id { get; init; }

		/// <summary>
		/// Name
		/// </summary>
		public required string Name { get; init; }

		/// <summary>
		/// Supply code of the referential product
		/// </summary>
		public string? SupplyCode { get; set; }

		/// <summary>
		/// Unit id
		/// </summary>
		public required Guid UnitId { get; set; }

		/// <summary>
		/// Single ID code of the referential product
		/// </summary>
		public string? SingleIdCode { get; init; }

		/// <summary>
		/// Optional referential link; null leaves the product unlinked. Unlike Id and Name, it can
		/// be reassigned after construction.
		/// </summary>
		public Guid? ReferentialId { get; set; }
		public string? ReferentialName { get; set; }
		/// <summary>
		/// Nullable here, while SeedPlant requires a family name.
		/// </summary>
		public string? FamilyName { get; set; }

	}
