/*
 * Declares the legend contract through two Load overloads at a given PVContextLevel: one returns
 * the MapLegendBloc of a single sheet and theme variable under a FilterBase, the other a list of
 * blocs for several LegendSheetRequest entries sharing one MapKind.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Legends
{
    /// <summary>
    /// Contrat du service LegendService
    /// </summary>
    public interface ILegendService
    {
        BusinessResult<MapLegendBloc> Load(Guid sheetId, Guid themeVariableId, FilterBase filter, PVContextLevel contextLevel);

        BusinessResult<List<MapLegendBloc>> Load(MapKind mapKind, IList<LegendSheetRequest> sheets, PVContextLevel contextLevel);
    }
}
