/*
 * Holds a farmer's id, name and identification string as settable properties.
 */
using System;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    public sealed class FarmerIdentification
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Identification { get; set; }
    }
}
