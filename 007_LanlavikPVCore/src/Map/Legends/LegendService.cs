/*
 * Loads map legend blocks, either for one sheet and theme variable under a filter or for several
 * sheet requests of one map kind. Both Load overloads follow the same path. Each opens a data
 * access session bound to its result object and resolves the current third only at the third
 * context level. It then hands the session connection and the result to a LegendDalService, stores
 * its output as the result value, and completes the session only when the result reports success.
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
    public class LegendService : ServiceBase, ILegendService
    {

        public BusinessResult<MapLegendBloc> Load(Guid sheetId, Guid themeVariableId, FilterBase filter, PVContextLevel contextLevel)
        {
            BusinessResult<MapLegendBloc> _tempResult = new BusinessResult<MapLegendBloc>();

            // The session receives the result object, and Complete is called only on success, so a
            // failed load leaves the session uncompleted when it is disposed.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_tempResult))
            {
                // Outside the third context level, Guid.Empty is passed to the DAL in place of a
                // current third.
                Guid currentThird = contextLevel == PVContextLevel.Third ? Lanlavik.PV.Common.PVContextService.GetCurrentThird(session.Connection as Connect, _tempResult) : Guid.Empty;

                LegendDalService _legendService = new LegendDalService();
                _legendService.Connect = session.Connection as Connect;
                // The DAL shares this result object, so failures it records there can make
                // IsSuccess false below.
                _legendService.Br = _tempResult;

                _tempResult.Value = _legendService.Load(sheetId, themeVariableId, currentThird, filter);

                if (_tempResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return _tempResult;
        }


        public BusinessResult<List<MapLegendBloc>> Load(MapKind mapKind, IList<LegendSheetRequest> sheets, PVContextLevel contextLevel)
        {
            BusinessResult<List<MapLegendBloc>> _tempResult = new BusinessResult<List<MapLegendBloc>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_tempResult))
            {
                Guid currentThird = contextLevel == PVContextLevel.Third ? Lanlavik.PV.Common.PVContextService.GetCurrentThird(session.Connection as Connect, _tempResult) : Guid.Empty;

                LegendDalService _legendService = new LegendDalService();
                _legendService.Connect = session.Connection as Connect;
                _legendService.Br = _tempResult;

                // All sheet requests are loaded in one DAL call within the same session, with the
                // same third applied to each.
                _tempResult.Value = _legendService.Load(mapKind, currentThird, sheets);

                if (_tempResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return _tempResult;
        }
    }
}
