using System;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>One item of a cost of an action (an equipment, a farm labourer, a supply) with its share of the cost.</summary>
    public class CostDetail
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal? Cost { get; set; }
    }
}
