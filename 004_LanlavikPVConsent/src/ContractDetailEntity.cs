/*
 * A contract detail belonging to one contract, together with its links to actions.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent
{
	public record ContractDetailEntity : IEntity
	{
		public Guid Id { get; set; }
		public Guid ContractId { get; set; }
		public int DomainId { get; set; }
		public string Name { get; set; } = null!;
		public string Description { get; set; } = null!;
		public string ConceptId { get; set; } = null!;

		/// <summary>
		/// Starts as an empty list, so links can be added without first checking for null.
		/// </summary>
		public ICollection<ContractDetailActionEntity> ContractDetailActions { get; set; } = new List<ContractDetailActionEntity>();
		public ContractEntity Contract { get; set; } = null!;
	}
}
