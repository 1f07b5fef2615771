/*
 * Collects stock entries per harvest year and derives from them a single date-ordered chain and an
 * ending-stock price. Add stores each year's list sorted by date. OrderedInputs flattens all
 * years, sorts them by date then item kind rank, and links each entry to the next through
 * NextInput. GetEndingStockPrice reads the per-year lists directly, so it does not depend on that
 * chain having been built.
 */
namespace Lanlavik.PV.Engine.Economic.Price
{
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common.Economic.Supply;
    using Lanlavik.PV.Engine.Economic.Utility;


    public class HarvestYearInputs
    {
        private Dictionary<HarvestYear, List<Input>> _inputs;

        // Cached result of last call of OrderedInputs calculus, use it to avoid to calculate it several times.
        private List<Input> _orderedInputs;

        // Force rebuild of returned collection if it's necessary
        private bool _needBuildOrderedInputs;

        public HarvestYearInputs()
        {
            _inputs = new Dictionary<HarvestYear, List<Input>>();
            _needBuildOrderedInputs = true;
        }

        public void Add(HarvestYear harvestYear, List<Input> inputList)
        {
            _needBuildOrderedInputs = true;
            // A second call for the same year replaces its list rather than appending to it, and
            // the caller's list is left unsorted because a sorted copy is stored.
            _inputs[harvestYear] = inputList.OrderBy(item => item.Date).ToList();
        }

        private void BuildOrderedInputs()
        {
            _orderedInputs = _inputs.Values.SelectMany(item => item).OrderBy(item => item.Date).ThenBy(item => ItemKindOrder.GetOrder(item.ItemKind)).ToList();

            Input lastInput = null;
            // The last entry in the order keeps whatever NextInput it already had, and every other
            // entry points to its successor.
            foreach (var currentInput in _orderedInputs)
            {
                if (lastInput != null)
                    lastInput.NextInput = currentInput;

                lastInput = currentInput;
            }
        }

        public decimal GetEndingStockPrice(HarvestYear harvestYear)
        {
            decimal price = 0;
            decimal totalQuantity = 0;
            // Entries of every year up to the given one take part, each weighted by the quantity
            // left after outputs of those years; e.g. 10 left at 2 and 30 left at 4 give (20 +
            // 120) / 40 = 3.5.
            foreach (var input in _inputs.Where(pair => pair.Key.YearId <= harvestYear.YearId).SelectMany(item => item.Value))
            {
                decimal quantity = input.GetAvailableQuantity(harvestYear);
                totalQuantity += quantity;
                price += quantity * input.Price;
            }

            // When nothing is left in stock the price is 0, which avoids a division by zero.
            if (totalQuantity == 0)
                return 0;
            return price / totalQuantity;
        }

        public Dictionary<HarvestYear, List<Input>> Content
        {
            get { return _inputs; }
        }

        public bool HasInput
        {
            get
            {
                if (_inputs.Count == 0)
                    return false;
                foreach (var inputs in _inputs.Values)
                    if (inputs.Count > 0)
                        return true;
                return false;
            }
        }

        public List<Input> OrderedInputs
        {
            get
            {
                if (_needBuildOrderedInputs)
                    BuildOrderedInputs();

                return _orderedInputs;
            }
        }
    }
}
