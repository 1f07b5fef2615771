using System;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An operation as listed in lookups.</summary>
    public class LookupOperation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
