using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A list of import parameters.</summary>
    public class ImportParametersCollection : List<ImportParameters>
    {
    }
}
