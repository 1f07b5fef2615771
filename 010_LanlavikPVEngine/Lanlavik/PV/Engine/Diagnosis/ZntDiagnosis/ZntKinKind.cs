namespace Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis
{
    /// <summary>The buffer zone a ZNT warning is about: the water zone, the residents' zone, or a zone in general;
    /// the NonMap kinds are found from the surfaces alone, without the map.</summary>
    public enum ZntKinKind
    {
        Zone = 0,
        Aqua = 1,
        Resident = 2,
        AquaNonMap = 3,
        ResidentNonMap = 4
    }
}
