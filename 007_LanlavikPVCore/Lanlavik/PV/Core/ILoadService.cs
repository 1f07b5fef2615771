/*
 * Declares one loader that takes a list of LookupFilterBase filters and returns a list of
 * LookupLoadingEntity with status in an out BusinessResult, so several lookups can go through one
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Contrat du service LoadService
    /// </summary>
    public interface ILoadService
    {
        List<LookupLoadingEntity> LoadEntities(List<LookupFilterBase> filters, out Lanlavik.Data.BusinessResult businessResult);
    }
}
