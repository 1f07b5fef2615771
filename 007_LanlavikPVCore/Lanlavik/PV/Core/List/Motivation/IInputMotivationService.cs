/*
 * Declares adding, loading, updating and deleting of motivations. Every call reports its outcome
 * through an out BusinessResult instead of a return value, so callers must read that result after
 * each call, including LoadMotivations, which also returns a collection.
 */
namespace Lanlavik.PV.Core.List.Motivation
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Motivation;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputMotivationService.</summary>
    public interface IInputMotivationService
    {
        /// <summary>
        /// Adds one motivation per call, while deletion takes a whole list of ids.
        /// </summary>
        void AddMotivation(Motivation motivation, out BusinessResult businessResult);

        void DeleteMotivations(List<Guid> motivationIds, out BusinessResult businessResult);

        MotivationCollection LoadMotivations(LoadingLevel loadingLevel, List<Guid> ids, MotivationFilter motivationFilter, out BusinessResult businessResult);

        void UpdateMotivation(Motivation motivation, out BusinessResult businessResult);
    }
}
