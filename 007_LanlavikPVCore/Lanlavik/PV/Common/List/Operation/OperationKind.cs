using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class OperationKind
    {
        public int Id { get; set; }

        public Guid AspectId { get; set; }

        public int SupportKindId { get; set; }

        public string Name { get; set; }
    }
}
