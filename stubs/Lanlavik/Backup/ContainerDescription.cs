// Stand-in for the maker's framework class Lanlavik.ContainerDescription: what one provider backs up, its business
// informations, and the descriptions under it.
using System;
using System.Collections.Generic;

namespace Lanlavik
{
    public class ContainerDescription
    {
        /// <summary>A description of a provider, placed under its parent description (none for a main one).</summary>
        public ContainerDescription(Guid providerId, ContainerDescription parent)
        {
            ProviderId = providerId;
            Parent = parent;
            parent?.SubDescriptions.Add(this);
        }

        public Guid ProviderId { get; }

        public ContainerDescription Parent { get; }

        public List<ContainerDescription> SubDescriptions { get; } = new List<ContainerDescription>();

        public List<BusinessInfo> BusinessInfos { get; } = new List<BusinessInfo>();

        public void AddBusinessInfo(BusinessInfo businessInfo)
        {
            BusinessInfos.Add(businessInfo);
        }
    }
}
