using Lanlavik.PV.Common.Third;
using System;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>A farm labor (farmer or worker).</summary>
    public class FarmLabor
    {
        public Guid Id { get; set; }

        public ThirdDescription ThirdDescription { get; set; }

        public FarmLaborDescription Description { get; set; }
    }
}
