using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility.SmartSync
{
    /// <summary>The diagnoses a smartphone asks for (by code) and the actions or plots they run on.</summary>
    public class DiagnosisParams
    {
        public List<string> Codes { get; set; }

        public List<Guid> Ids { get; set; }
    }
}
