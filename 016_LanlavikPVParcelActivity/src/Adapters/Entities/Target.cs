namespace Lanlavik.PV.ParcelActivity.Adapters.Entities;

	/// <summary>
	/// Target entity
	/// </summary>
	public sealed record Target
	{
		/// <summary>
		/// Uid
		/// </summary>
		public Guid Id { get; set; }
		/// <summary>
		/// Name/Label
		/// </summary>
		public string? Name { get; set; }
		/// <summary>
		/// Code
		/// </summary>
		public string? Code { get; set; }
	}
