/*
 * Declares the same four operations for burrying modes with the same conventions: single-item add
 * and update, bulk delete by ids, a filter-driven load returning a collection, and an out
 * BusinessResult on each call.
 */
namespace Lanlavik.PV.Core.List.Burrying
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Burrying;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputBurryingModeService.</summary>
    public interface IInputBurryingModeService
    {
        void AddBurryingMode(BurryingMode burryingMode, out BusinessResult businessResult);

        BurryingModeCollection LoadBurryingModes(BurryingModeFilter burryingModeFilter, out BusinessResult businessResult);

        void UpdateBurryingMode(BurryingMode burryingMode, out BusinessResult businessResult);

        void DeleteBurryingModes(List<Guid> burryingModeIds, out BusinessResult businessResult);
    }
}
