/*
 * A named list type of ResiduAnalysisData entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class ResiduAnalysisDataCollection : System.Collections.Generic.List<ResiduAnalysisData>
    {
    }
}
