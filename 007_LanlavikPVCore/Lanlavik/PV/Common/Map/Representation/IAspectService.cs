using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>
    /// Contract of the service of the aspects (how the map objects are drawn).
    /// </summary>
    public interface IAspectService
    {
        void AddAspects(AspectCollection aspects, out BusinessResult businessResult);

        void UpdateAspects(AspectCollection aspects, out BusinessResult businessResult);

        void DeleteAspects(List<Guid> aspectIds, out BusinessResult businessResult);

        AspectCollection LoadAspects(List<Guid> aspectIds, out BusinessResult businessResult);

        Guid GetDefaultAspectId(Guid themeVariableId, out BusinessResult businessResult);

        void DuplicateAspectsObjectBusinessKind(out BusinessResult businessResult);
    }
}
