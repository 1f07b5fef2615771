using System;

namespace Lanlavik.PV.Common.OAD
{
    /// <summary>A connected service (contract) of an advice tool partner, subscribed by the farm.</summary>
    public class OADContract
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
