using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>A third working on an operation.</summary>
    public class OperationThird
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
