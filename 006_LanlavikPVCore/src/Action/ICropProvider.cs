/*
 * Abstracts fetching crop lookup records for a given set of crop identifiers.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.Action
{
    public interface ICropProvider
    {
        IEnumerable<LookupCrop> GetCrops(IEnumerable<Guid> cropIds);
    }
}
