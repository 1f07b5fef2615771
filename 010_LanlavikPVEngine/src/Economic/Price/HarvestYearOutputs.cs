/*
 * Holds stock outputs per harvest year and prices them as a weighted average of the inputs they
 * consumed. Add replaces a year's list as given, without sorting. OrderedOutputs sorts the
 * flattened outputs by date then item kind rank on every call.
 */
namespace Lanlavik.PV.Engine.Economic.Price
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Engine.Economic.Utility;


    public class HarvestYearOutputs
    {
        private Dictionary<HarvestYear, List<Output>> _outputs;


        public HarvestYearOutputs()
        {
            _outputs = new Dictionary<HarvestYear, List<Output>>();
        }


        public void Add(HarvestYear harvestYear, List<Output> outputList)
        {
            _outputs[harvestYear] = outputList;
        }

        public List<Output> Get(HarvestYear harvestYear)
        {
            List<Output> outputList;
            // Returns null when the year has no list.
            _outputs.TryGetValue(harvestYear, out outputList);
            return outputList;
        }

        public decimal? GetWeightedAveragePrice(HarvestYear harvestYear)
        {
            decimal itemOutputPrice = 0;
            decimal consomation = 0;
            List<Output> outputList;
            _outputs.TryGetValue(harvestYear, out outputList);
            if (outputList != null)
            {
                // Returns add their cost to the total but not their quantity, so a return shifts
                // the price without changing the divisor; e.g. costs 100 and 50 over 20 and 10
                // units give 150 / 30 = 5.
                foreach (Output output in outputList)
                {
                    itemOutputPrice += output.GetTotalCost();
                    if (!output.IsReturn)
                    {
                        consomation += output.GetAffectedQuantity();
                    }
                }
            }
            // A missing year, an empty list or a list of only returns gives null rather than a
            // division by zero.
            if (consomation > 0)
            {
                return itemOutputPrice/consomation;
            }
            return null;
        }

        /// <summary>
        /// Return an enumeration of outputs.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Output> Outputs()
        {
            return _outputs.Values.SelectMany(item => item);
        }

        /// <summary>
        /// Return an enumeration of outputs ordered by date and item kind.
        /// </summary>
        public IOrderedEnumerable<Output> OrderedOutputs()
        {
            return Outputs().OrderBy(output => output.Date).ThenBy(item => ItemKindOrder.GetOrder(item.ItemKind));
        }
    }
}
