namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>Code of a fodder; Default when none is chosen.</summary>
    public enum FodderCode
    {
        Default = 0
    }
}
