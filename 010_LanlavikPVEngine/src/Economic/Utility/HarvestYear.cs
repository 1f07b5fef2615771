namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System.Collections.Generic;
    using Lanlavik;
    using System;

    /// <summary>
    /// A season in a chain ordered by year: Next points to the later year, Previous to the earlier.
    /// </summary>
    public class HarvestYear
    {
        public Int32 YearId { get; set; }
        public Guid HarvestYearId { get; set; }

        public HarvestYear NextHarvestYear { get; set; }
        public HarvestYear PreviousHarvestYear { get; set; }

        /// <summary>
        /// Donne la liste des ids de campagnes de la première campagne à la campagne passées en param
        /// </summary>
        /// <param name="max"></param>
        /// <returns></returns>
        public IEnumerable<Guid> HarvestYearIds(Guid max)
        {   

            // This season is always returned first, even when max is never reached.
            yield return this.HarvestYearId;

            if (GuidHelper.IsEqual(this.HarvestYearId, max))
            {
                yield break;
            }

            HarvestYear nextHarvestYear = this.NextHarvestYear;

            // When max is not later in the chain, every following season is returned.
            while (nextHarvestYear != null)
            {
                yield return nextHarvestYear.HarvestYearId;

                if (GuidHelper.IsEqual(nextHarvestYear.HarvestYearId, max))
                {
                    yield break;
                }

                nextHarvestYear = nextHarvestYear.NextHarvestYear;
            }
        }
        /// <summary>
        /// Donne la liste des ids de campagnes de la campagne courante aux campagnes suivantes
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Guid> NextHarvestYearIds()
        {
            // The current season is included first.
            yield return this.HarvestYearId;

            HarvestYear nextHarvestYear = this.NextHarvestYear;

            while (nextHarvestYear != null)
            {
                yield return nextHarvestYear.HarvestYearId;

                nextHarvestYear = nextHarvestYear.NextHarvestYear;
            }
        }
        /// <summary>
        /// Donne la liste des ids de campagnes de la campagne courante aux campagnes précédentes
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Guid> PreviousHarvestYearIds()
        {

            // The current season is included first, then the earlier ones down to the oldest.
            yield return this.HarvestYearId;

            HarvestYear prevHarvestYear = this.PreviousHarvestYear;

            while (prevHarvestYear != null)
            {
                yield return prevHarvestYear.HarvestYearId;

                prevHarvestYear = prevHarvestYear.PreviousHarvestYear;
            }
        }
    }
}
