namespace Lanlavik.PV.Common
{
    /// <summary>Concepts of the data model by their stored id, as the change history tables name them.</summary>
    public enum PvConcept
    {
        PLOT = 1,
        Plot_History = 2,
        Plot_Link_History_Plot = 3
    }
}
