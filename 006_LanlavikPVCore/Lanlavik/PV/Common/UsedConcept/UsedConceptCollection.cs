using System.Collections.Generic;

namespace Lanlavik.PV.Common.UsedConcept
{
    /// <summary>A list of UsedConcept.</summary>
    public class UsedConceptCollection : List<UsedConcept>
    {
    }
}
