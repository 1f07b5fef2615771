/*
 * Declares the farm labor operations on top of ILoader and IMerger typed on FarmLabor and
 * FarmLaborFilter. Add, single load and delete report through an out BusinessResult, while the
 * collection load and the update return one. Deletion carries a checkLastAdministrator flag. A
 * further query asks whether actions with a piece-work operation exist for a
 * FarmLaborReportFilter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Contrat du service InputFarmLaborService
    /// </summary>
    public interface IInputFarmLaborService : ILoader<Common.Third.FarmLabor.FarmLabor, FarmLaborFilter>, IMerger<Common.Third.FarmLabor.FarmLabor, FarmLaborFilter>
    {
        void AddFarmLabor(Common.Third.FarmLabor.FarmLabor farmLabor, out BusinessResult businessResult);

        Common.Third.FarmLabor.FarmLabor LoadFarmLabor(Guid farmLaborId, FarmLaborInfoLevels farmLaborInfoLevel, out BusinessResult businessResult);

        BusinessResult<FarmLaborCollection> LoadFarmLabors(FarmLaborFilter farmLaborFilter);

        BusinessResult UpdateFarmLabor(Common.Third.FarmLabor.FarmLabor farmLabor, FarmLaborInfoLevels farmLaborInfoLevel);

        void DeleteFarmLabors(List<Guid> farmLaborIds, bool checkLastAdministrator, out BusinessResult businessResult);

        bool HasActionsWithPieceWorkOperation(Engine.Printing.DalFilters.FarmLaborReportFilter filter, out BusinessResult businessResult);
    }
}
