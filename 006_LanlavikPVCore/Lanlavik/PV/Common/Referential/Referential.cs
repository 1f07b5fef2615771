using System;

namespace Lanlavik.PV.Common.Referential
{
    /// <summary>A referential (reference data set): its version and the application versions it suits.</summary>
    public class Referential
    {
        public Guid Id { get; set; }

        public string ReferentialVersion { get; set; }

        public string ApplicationMinVersion { get; set; }

        public string ApplicationMaxVersion { get; set; }

        /// <summary>1 once the last publication of the referential went through, 0 while it runs or after a failure.</summary>
        public short IsUpdateComplete { get; set; }

        /// <summary>Date of the last publication.</summary>
        public DateTime UpdateDate { get; set; }
    }
}
