using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>A third as the lists show it.</summary>
    public class LookupThird
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string FirstName { get; set; }

        /// <summary>National identification (SIRET in France).</summary>
        public string NationalIdentification { get; set; }
    }
}
