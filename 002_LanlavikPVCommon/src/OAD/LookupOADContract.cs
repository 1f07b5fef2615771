using System;

namespace Lanlavik.PV.Common.OAD
{
    /// <summary>A connected service (contract) of an advice tool partner, as the contract lookup of the farm shows it.</summary>
    public class LookupOADContract
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
