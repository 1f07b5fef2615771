using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Copy
{
    /// <summary>Mappings of external variables kept per destination sheet for the current third.</summary>
    public interface IExternalVarMappingSettingsService
    {
        BusinessResult<List<ExternalVariableMapping>> Load(Guid dstSheetId);

        BusinessResult Save(Guid dstSheetId, IList<ExternalVariableMapping> variables);
    }
}
