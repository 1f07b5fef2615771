using System;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A variable as a lookup list of the map shows it: its id and name.</summary>
    public class LookupVariable
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
