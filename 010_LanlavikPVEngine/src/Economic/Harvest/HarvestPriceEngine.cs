/*
 * Loads the invoice and action movements for one farm, one harvest year and a set of harvests,
 * then passes them to HarvestPriceComputer to get an average price per harvest. The harvest years
 * are read once per engine instance, on the first Execute, and reused by later calls.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class HarvestPriceEngine
    {
        private readonly MovementLoader _movementLoader;
        private readonly HarvestYearLoader _harvestYearLoader;
        private HarvestYears _harvestYears;

        public HarvestPriceEngine(Connect connect, BusinessResult businessResult)
        {
            _movementLoader = new MovementLoader(businessResult, connect);
            _harvestYearLoader = new HarvestYearLoader(businessResult, connect);
        }

        public HarvestPrices Execute(Harvests harvests, Guid farmId, HarvestYear harvestYear)
        {
            // Cached for the lifetime of this instance, so changes to harvest years after the
            // first call are not seen.
            if(_harvestYears == null)
            {
                _harvestYears = _harvestYearLoader.GetHarvestYears();
            }

            _movementLoader.Harvests = harvests;
            _movementLoader.HarvestYears = _harvestYears;

            // Uses the loaded HarvestYear instead of the caller's, so the computer's lookup key is
            // the same object the loader puts on each movement.
            var hy = _harvestYears.Get(harvestYear.HarvestYearId);
            // Only the requested year's movements are loaded; earlier years are not.
            var movements = _movementLoader.Load(new List<Guid>() { hy.HarvestYearId }, harvests.HarvestIds, farmId);

            var priceComputer = new HarvestPriceComputer() { Movements = movements };

            return priceComputer.Compute(harvests, farmId, hy);
        }
    }
}
