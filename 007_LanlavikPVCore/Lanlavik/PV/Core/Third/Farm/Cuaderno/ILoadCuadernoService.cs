/*
 * Declares three parameterless loads of Cuaderno lookup lists: measure efficiencies, preventive
 * measures and autonomous communities. Each returns the whole list inside a BusinessResult.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    /// <summary>
    /// Contrat du service LoadCuadernoService
    /// </summary>
    public interface ILoadCuadernoService
    {
        BusinessResult<List<LookupMeasureEfficiency>> LoadAllMeasureEfficiencies();

        BusinessResult<List<LookupPreventiveMeasure>> LoadAllPreventiveMeasures();

        BusinessResult<List<LookupAutonomousCommunity>> LoadAllAutonomousCommunities();
    }
}
