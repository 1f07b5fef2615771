/*
 * Declares advice operations: add, update, delete, two loaders, marking advices to update, OAD
 * invalidation and GetAdvices. OAD invalidation takes a command Guid, third ids and one harvest
 * year. The loaders return BusinessResult<AdviceCollection>, while GetAdvices returns the
 * collection directly with an out BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Advice;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core
{
    /// <summary>Contract of AdviceService: its public methods.</summary>
    public interface IAdviceService
    {
        BusinessResult UpdateAdvice(AdviceCollection advices, AdviceInfoLevel adviceInfoLevel);

        /// <summary>
        /// Add also takes an AdviceKind, which update does not, and reports status through an out
        /// parameter.
        /// </summary>
        void AddAdvice(AdviceCollection advices, AdviceInfoLevel adviceInfoLevel, AdviceKind adviceKind, out BusinessResult businessResult);

        void DeleteAdvices(List<Guid> ids, out BusinessResult businessResult);

        BusinessResult<AdviceCollection> LoadAdvices(AdviceFilter adviceFilter);

        BusinessResult<AdviceCollection> LoadAdvicesWithCalculatedProperties(AdviceFilter filter);

        /// <summary>
        /// Takes no arguments, so its scope cannot come from the caller.
        /// </summary>
        BusinessResult MarkAdvicesToUpdate();

        BusinessResult InvalidateOAD(Guid commandOad, List<Guid> thirdIds, Guid harvestYearId);

        AdviceCollection GetAdvices(AdviceFilter adviceFilter, out BusinessResult businessResult);
    }
}
