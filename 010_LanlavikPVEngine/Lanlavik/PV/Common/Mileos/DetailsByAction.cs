using System;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>An action sent to the Mileos service: its id and a line describing it.</summary>
    public class DetailsByAction
    {
        public Guid Id { get; set; }

        public string Infos { get; set; }
    }
}
