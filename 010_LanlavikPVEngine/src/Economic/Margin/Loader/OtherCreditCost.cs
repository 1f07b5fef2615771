/*
 * Holds one other credit cost as filled by OtherCreditCostLoader: its farm, harvest year, amount
 * and economic item, plus the surfaces of the supports attached to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class OtherCreditCost
    {
        public OtherCreditCost()
        {
            Supports = new Dictionary<Guid, OtherCreditCostSupport>();
        }

        public Guid Id { get; set; }
        public Dictionary<Guid, OtherCreditCostSupport> Supports { get; set; }
        public Guid FarmId { get; set; }
        public Guid HarvestYearId { get; set; }
        public decimal TotalAmount { get; set; }
        public EconomicItem EconomicItem { get; set; }
        private decimal _totalSurface;
        public decimal TotalSurface
        {
            get
            {
                // When any support is attached, the surface is the sum of the support surfaces
                // (3.5 and 1.5 give 5) and the stored value is ignored. The value set from plots
                // applies only when there are no supports.
                if (Supports.Any())
                {
                    return Supports.Values.Sum(item => item.Surface);
                }
                else
                {
                    return _totalSurface;
                }
            }
            set
            {
                _totalSurface = value;
            }
        }
    }
}
