/*
 * Keyed store of HarvestYear objects by Id. It offers lookups by Id and by YearId, a filter up to
 * a given YearId, and the sequence of all Ids.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class HarvestYears
    {
        private Dictionary<Guid, HarvestYear> _harvests;

        public HarvestYears()
        {
            this._harvests = new Dictionary<Guid, HarvestYear>();
        }

        public void Add(HarvestYear harvestYear)
        {
            // Dictionary.Add throws ArgumentException when the Id is already present.
            this._harvests.Add(harvestYear.HarvestYearId, harvestYear);
        }

        public HarvestYear Get(Guid harvestYearId)
        {
            // Throws KeyNotFoundException for an unknown Id.
            return this._harvests[harvestYearId];
        }

        public HarvestYear GetYearId(Int32 yearId)
        {
            // Linear scan over all years; returns null when no year has that YearId.
            return this._harvests.Values.FirstOrDefault(item => item.YearId == yearId);
        }

        /// <summary>
        /// Retourne la liste des campagnes depuis la premiere campagne au year donné
        /// </summary>
        /// <param name="maxYear"></param>
        /// <returns></returns>
        public List<HarvestYear> GetHarvestYear(Int32 maxYear)
        {
            // The result follows the dictionary's enumeration order, not YearId order, so a caller
            // that needs a sequence must sort it.
            return this._harvests.Values.Where(item => item.YearId <= maxYear).ToList();
        }

        public IEnumerable<Guid> HarvestYearIds()
        {
            return this._harvests.Values.Select(item => item.HarvestYearId);
        }
    }
}
