/*
 * Declares three parameterless loads of PLVH lookup lists: communities, farm modes and region
 * kinds. Each returns the whole list inside a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm.PLVH;

namespace Lanlavik.PV.Core.Third.Farm.PLVH
{
    /// <summary>
    /// Contrat du service LoadPLVHService
    /// </summary>
    public interface ILoadPLVHService
    {
        BusinessResult<List<LookupCommunity>> LoadLookupCommunities();

        BusinessResult<List<LookupFarmMode>> LoadLookupFarmModes();

        BusinessResult<List<LookupRegionKind>> LoadLookupRegionKinds();
    }
}
