/*
 * Declares adding, deleting by id, loading, single and batch updating of ZNT kinds, plus
 * duplication of their visibility. Every member reports through an out BusinessResult.
 */
namespace Lanlavik.PV.Core.List.ZNT
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.Equipment;
    using Lanlavik.PV.Common.List.ZNT;
    using Lanlavik.PV.Core.Equipment;
    using Lanlavik.PV.Core.List.ZNT;
    using Lanlavik.ServiceModel;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputZNTKindService.</summary>
    public interface IInputZNTKindService
    {
        void AddZNTKind(ZNTKind zntKind, out BusinessResult businessResult);

        void DeleteZNTKinds(List<Guid> zntKindIds, out BusinessResult businessResult);

        ZNTKindCollection LoadZNTKinds(bool displayOnlyVisibleInList, out BusinessResult businessResult);

        void UpdateZNTKind(ZNTKind zntKind, out BusinessResult businessResult);

        /// <summary>
        /// Takes a ZNTKindCollection, so several kinds change in one call, while UpdateZNTKind
        /// changes only one.
        /// </summary>
        void UpdateZNTKinds(ZNTKindCollection zntKinds, out BusinessResult businessResult);

        /// <summary>
        /// Takes no argument, so what it duplicates is fixed by the implementation.
        /// </summary>
        void DuplicateZNTKindVisibility(out BusinessResult businessResult);
    }
}
