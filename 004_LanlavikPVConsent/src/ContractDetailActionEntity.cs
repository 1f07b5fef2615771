/*
 * Links one contract detail to an action by the action's code and domain id.
 */
using System;

using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent
{
	public record ContractDetailActionEntity : IEntity
	{
		public Guid ContractDetailId { get; set; }
		public string ActionCode { get; set; }
		public int DomainId { get; set; }
		public ContractDetailEntity ContractDetail { get; set; }
	}
}
