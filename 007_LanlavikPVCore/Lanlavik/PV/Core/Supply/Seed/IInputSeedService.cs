/*
 * Declares seed upkeep on top of ILoader and IMerger over Seed and SeedFilter, with each member
 * returning a BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>Contract of InputSeedService: its public methods.</summary>
    public interface IInputSeedService : ILoader<Lanlavik.PV.Common.Supply.Seed.Seed, SeedFilter>, IMerger<Lanlavik.PV.Common.Supply.Seed.Seed, SeedFilter>
    {
        /// <summary>
        /// Besides its status, adding a seed hands back a variety id through the out parameter.
        /// </summary>
        BusinessResult AddSeed(Lanlavik.PV.Common.Supply.Seed.Seed seed, bool isWarningTestNeeded, out Guid varietyId);

        BusinessResult<SeedCollection> LoadSeeds(SeedFilter seedFilter);

        BusinessResult UpdateSeed(Lanlavik.PV.Common.Supply.Seed.Seed seed, bool isWarningTestNeeded);

        BusinessResult DeleteSeeds(List<Guid> seedIds);
    }
}
