/*
 * Declares the excluded area contract: Load and Delete take the same ExcludedAreaFilter, Add takes
 * ExcludedAreaMapObject items, and each call returns a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputExcludedAreaService
    /// </summary>
    public interface IInputExcludedAreaService
    {
        BusinessResult<List<ExcludedArea>> Load(ExcludedAreaFilter filter);

        BusinessResult Add(IList<ExcludedAreaMapObject> areas);

        BusinessResult Delete(ExcludedAreaFilter filter);
    }
}
