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
    }
}
