/*
 * A function that also carries the ids of the tasks the user may run. Its constructor fixes the
 * Id, and Clone copies the id list.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>The "AvailableTasksPVFunction" function: the tasks the user may run.</summary>
    public class AvailableTasksPVFunctionPV : FunctionPV
    {
        public AvailableTasksPVFunctionPV()
        {
            Id = "AvailableTasksPVFunction";
        }

        public List<Guid> AvailableTasksPVIds { get; set; } = new List<Guid>();

        public override FunctionPV Clone()
        {
            // The cast throws InvalidCastException unless base.Clone returns an
            // AvailableTasksPVFunctionPV. Building a new List keeps the clone from sharing the
            // original's ids.
            AvailableTasksPVFunctionPV clone = (AvailableTasksPVFunctionPV)base.Clone();
            clone.AvailableTasksPVIds = new List<Guid>(AvailableTasksPVIds);
            return clone;
        }
    }
}
