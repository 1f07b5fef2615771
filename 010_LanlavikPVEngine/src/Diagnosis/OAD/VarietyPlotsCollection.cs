using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.OAD
{
    /// <summary>
    /// The varieties of the plots of a Mileos diagnosis, one entry per variety code.
    /// </summary>
    public class VarietyPlotsCollection : List<VarietyPlots>
    {
    }
}
