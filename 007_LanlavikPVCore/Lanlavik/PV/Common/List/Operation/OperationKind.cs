using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>A kind of operation (PV_System.OperationKind); the constants are the kind ids the action DALs compare
    /// an operation's OperationKindId with (the numbers of <see cref="OperationKinds"/>).</summary>
    public class OperationKind
    {
        public const int Harvest = (int)OperationKinds.Harvest;

        public int Id { get; set; }

        public Guid AspectId { get; set; }

        public int SupportKindId { get; set; }

        public string Name { get; set; }
    }
}
