/*
 * Record for an action: a code and name, scoped to one domain id.
 */
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent
{
	public record ActionEntity : IEntity
	{
		public string Code { get; set; } = null!;
		public int DomainId { get; set; }
		public string Name { get; set; } = null!;
	}
}
