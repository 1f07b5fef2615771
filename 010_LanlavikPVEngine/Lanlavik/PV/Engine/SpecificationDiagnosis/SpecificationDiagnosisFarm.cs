using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>A farm the specification diagnosis checks: its name, code and surface.</summary>
    public class SpecificationDiagnosisFarm
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public decimal Surface { get; set; }
    }
}
