/*
 * Carries the id and name of one equipment in an operation's equipment collection.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>An equipment an operation uses.</summary>
    public class OperationEquipment
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
