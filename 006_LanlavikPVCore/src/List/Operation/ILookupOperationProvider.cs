/*
 * Read-only dictionary of operation lookups keyed by id, whose Load takes ids and reports a
 * BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Core.List.Operation
{
    public interface ILookupOperationProvider : IReadOnlyDictionary<Guid, LookupOperation>
    {
        void Load(IEnumerable<Guid> ids, out BusinessResult br);
    }
}
