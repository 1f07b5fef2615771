using System;

namespace Lanlavik.PV.Common.OAD
{
    /// <summary>A partner providing advice tools (OAD), as the partner lookup of the farm's advice contracts shows it.</summary>
    public class LookupOADPartner
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
