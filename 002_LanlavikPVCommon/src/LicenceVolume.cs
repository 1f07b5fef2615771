namespace Lanlavik.PV.Common
{
    /// <summary>Volumes a licence counts.</summary>
    public enum LicenceVolume
    {
        NONE,
        FARMNUMBER,
        COMPANYUSERNUMBER,
        FARMUSERNUMBER
    }
}
