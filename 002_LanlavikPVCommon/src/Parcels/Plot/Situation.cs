namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// The situation of a planted grape: the id of its PV_System.Situation row (PV.PlantedGrape.SituationId, an int). The
    /// code names no situation; the values are the table's.
    /// </summary>
    public enum Situation
    {
    }
}
