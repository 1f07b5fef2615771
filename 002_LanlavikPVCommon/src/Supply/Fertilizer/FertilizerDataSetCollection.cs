/*
 * A List of FertilizerDataSet that starts empty or copies the items of a given sequence, keeping
 * their order.
 */
namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class FertilizerDataSetCollection : System.Collections.Generic.List<FertilizerDataSet>
    {
        public FertilizerDataSetCollection()
        {
        }

        public FertilizerDataSetCollection(System.Collections.Generic.IEnumerable<FertilizerDataSet> fertilizerDataSets) : base(fertilizerDataSets)
        {
        }
    }
}
