/*
 * Read-only Guid-to-aspect dictionary plus a Load taking ids, whose outcome comes back as an out
 * business result.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation
{
    public interface IAspectProvider : IReadOnlyDictionary<Guid, Common.Map.Representation.Aspect>
    {
        void Load(IEnumerable<Guid> ids, out Data.BusinessResult br);
    }
}
