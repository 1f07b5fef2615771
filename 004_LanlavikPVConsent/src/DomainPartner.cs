/*
 * Immutable pairing of a domain id with a partner id.
 */
using System;

namespace Lanlavik.PV.Consent
{
	public sealed record DomainPartner
	{
		public int DomainId { get; init; }
		public Guid PartnerId { get; init; }
	}
}
