/*
 * Declares the excluded Znt area contract: Load and Delete take the same ExcludedZntAreaFilter,
 * and Add takes ExcludedZntAreaMapObject items, each call returning a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Znt;

namespace Lanlavik.PV.Core.Map.Znt
{
    /// <summary>
    /// Contrat du service InputExcludedZntAreaService
    /// </summary>
    public interface IInputExcludedZntAreaService
    {
        BusinessResult<List<ExcludedZntArea>> Load(ExcludedZntAreaFilter filter);

        BusinessResult Add(IList<ExcludedZntAreaMapObject> areas);

        BusinessResult Delete(ExcludedZntAreaFilter filter);
    }
}
