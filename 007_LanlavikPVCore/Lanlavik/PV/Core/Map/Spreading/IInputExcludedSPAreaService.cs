/*
 * Declares the excluded SP area contract: Count, Load and Delete take the same
 * ExcludedSPAreaFilter, so one filter can size, read or remove a set, and Add takes
 * ExcludedSPAreaMapObject items.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Contrat du service InputExcludedSPAreaService
    /// </summary>
    public interface IInputExcludedSPAreaService
    {
        BusinessResult<int> Count(ExcludedSPAreaFilter filter);

        BusinessResult<List<ExcludedSPArea>> Load(ExcludedSPAreaFilter filter);

        BusinessResult Add(IList<ExcludedSPAreaMapObject> areas);

        BusinessResult Delete(ExcludedSPAreaFilter filter);
    }
}
