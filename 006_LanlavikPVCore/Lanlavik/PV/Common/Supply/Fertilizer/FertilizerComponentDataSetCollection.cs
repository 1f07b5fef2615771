/*
 * An empty subclass of List<FertilizerComponentDataSet> that adds no members.
 */
namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class FertilizerComponentDataSetCollection : System.Collections.Generic.List<FertilizerComponentDataSet>
    {
    }
}
