namespace Lanlavik.PV.Common.Fertilizing
{
    public class FertiDefaultValuesCollection : System.Collections.Generic.List<FertiDefaultValues>
    {
    }
}
