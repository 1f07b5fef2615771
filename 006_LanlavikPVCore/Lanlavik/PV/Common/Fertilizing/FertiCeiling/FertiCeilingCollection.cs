namespace Lanlavik.PV.Common.Fertilizing.FertiCeiling
{
    public class FertiCeilingCollection : System.Collections.Generic.List<FertiCeiling>
    {
    }
}
