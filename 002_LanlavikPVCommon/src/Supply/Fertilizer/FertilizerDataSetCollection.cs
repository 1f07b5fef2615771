namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    public class FertilizerDataSetCollection : System.Collections.Generic.List<FertilizerDataSet>
    {
    }
}
