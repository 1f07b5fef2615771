/*
 * A lookup entry for an operation kind: an int Id and a Name, together with a ResourceId string.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    public class LookupOperationKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceId { get; set; }
    }
}
