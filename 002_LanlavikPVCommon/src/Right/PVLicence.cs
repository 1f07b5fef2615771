using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The PV licence of the solution: activities, commercial modules, country and customer kind.</summary>
    public class PVLicence
    {
        public Lanlavik.Progiciel.Data.Licence.ActivityCollection Activities { get; set; }

        public CommercialModuleKinds CommercialModules { get; set; }

        public string CountryCode { get; set; }

        public CustomerKind CustomerKind { get; set; }
    }
}
