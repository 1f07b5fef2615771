using System;

namespace Lanlavik.PV.Common.OAD
{
    /// <summary>A partner providing advice tools (OAD), as the farm's advice contracts name it.</summary>
    public class OADPartner
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
