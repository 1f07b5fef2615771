using System;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>An exclusion parameter of spreading settings (PV.ExclusionParameter): an object kind and an effluent kind.</summary>
    public abstract class ExclusionParameterBase
    {
        public Guid Id { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public Guid SpeKindId { get; set; }
    }
}
