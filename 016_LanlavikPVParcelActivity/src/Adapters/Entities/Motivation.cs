namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

	/// <summary>
	/// Motivation entity
	/// </summary>
	public sealed record Motivation
	{
		/// <summary>
		/// Uid
		/// </summary>
		public required Guid Id { get; init; }
		/// <summary>
		/// Name/Label
		/// </summary>
		public required string Name { get; init; }
	}
