using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Supply.Seed.InputSeed;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Supply.Seed
{
    /// <summary>
    /// Class which contains input parameters for seed data generation.
    /// </summary>
    public class SeedDataGenerationParameters : DataGenerationParameters<InputSeedModule, Common.Supply.Seed.Seed, SeedView>
    {
        /// <summary>
        /// Gets or sets the seed ids.
        /// </summary>
        /// <value>The seed ids.</value>
        public List<Guid> SeedIds { get; set; }
    }
}
