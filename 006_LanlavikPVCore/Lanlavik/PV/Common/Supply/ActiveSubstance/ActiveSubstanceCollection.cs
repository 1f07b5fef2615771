namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    public class ActiveSubstanceCollection : System.Collections.Generic.List<ActiveSubstance>
    {
    }
}
