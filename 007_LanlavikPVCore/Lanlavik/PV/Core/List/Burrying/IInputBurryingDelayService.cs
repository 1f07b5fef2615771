/*
 * Declares add, filtered load, update and bulk delete for burrying delays. Add and update take one
 * item and delete takes a list of ids, and every call reports through an out BusinessResult, with
 * only load returning a value, its collection.
 */
namespace Lanlavik.PV.Core.List.Burrying
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Burrying;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputBurryingDelayService.</summary>
    public interface IInputBurryingDelayService
    {
        void AddBurryingDelay(BurryingDelay burryingDelay, out BusinessResult businessResult);

        BurryingDelayCollection LoadBurryingDelays(BurryingDelayFilter burryingDelayFilter, out BusinessResult businessResult);

        void UpdateBurryingDelay(BurryingDelay burryingDelay, out BusinessResult businessResult);

        void DeleteBurryingDelays(List<Guid> burryingDelaysIds, out BusinessResult businessResult);
    }
}
