/*
 * Declares adding, deleting by id, loading and updating of soil kinds, plus duplication of the
 * soil kind aspect. Every member reports through an out BusinessResult. The SoilKind alias picks
 * the common entity type, because the enclosing namespace has the same name.
 */
namespace Lanlavik.PV.Core.List.SoilKind
{
    using Lanlavik.Data;
    using Lanlavik.Data.Constants;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Common.List.SoilKind;
    using Lanlavik.ServiceModel;
    using SoilKind = Lanlavik.PV.Common.List.SoilKind.SoilKind;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputSoilKindService.</summary>
    public interface IInputSoilKindService
    {
        void AddSoilKind(SoilKind soilKind, out BusinessResult businessResult);

        void DeleteSoilKinds(List<Guid> soilKindIds, out BusinessResult businessResult);

        SoilKindCollection LoadSoilKinds(bool displayOnlyVisibleInList, out BusinessResult businessResult);

        void UpdateSoilKind(SoilKind soilKind, out BusinessResult businessResult);

        /// <summary>
        /// Takes no input, so what it duplicates is decided entirely by the implementation.
        /// </summary>
        void DuplicateSoilKindAspect(out BusinessResult businessResult);
    }
}
