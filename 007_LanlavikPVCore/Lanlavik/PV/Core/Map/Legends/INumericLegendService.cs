/*
 * Declares the numeric legend contract: Load reads the NumericLegendSettings of one variable at a
 * PVContextLevel, and Save writes a whole list in one call, reporting only a BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Legends
{
    /// <summary>
    /// Contrat du service NumericLegendService
    /// </summary>
    public interface INumericLegendService
    {
        BusinessResult<NumericLegendSettings> Load(Guid variableId, PVContextLevel contextLevel);

        BusinessResult Save(List<NumericLegendSettings> numericLegends);
    }
}
