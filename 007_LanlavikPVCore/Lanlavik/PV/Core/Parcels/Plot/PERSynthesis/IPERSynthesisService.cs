/*
 * Computes the PER cockpit for one farm and harvest year, and builds an OFAG crop synthesis from
 * item data and two caller-supplied counts.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Contrat du service PERSynthesisService
    /// </summary>
    public interface IPERSynthesisService
    {
        BusinessResult<CockpitPER> ComputeCockpitPER(Guid harvestYearId, Guid farmId);

        BusinessResult<OFAGCropSynthesis> GetOFAGCropSynthesis(List<OFAGCropSynthesisItem> data, int vegetableFamilyNumber, int fruitTreeNumber);
    }
}
