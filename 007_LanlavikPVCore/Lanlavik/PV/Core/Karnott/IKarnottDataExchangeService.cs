/*
 * Declares a data-exchange contract that adds actions, loads equipments for one farm group and
 * plots for sets of harvest years and farm groups. It also reads an operation lookup and, for a
 * given third, its settings, its rights and a spatial reference system id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>
    /// Contrat du service KarnottDataExchangeService
    /// </summary>
    public interface IKarnottDataExchangeService
    {
        BusinessResult AddActions(ActionCollection actions);

        BusinessResult<List<KarnottEquipment>> LoadEquipments(Guid farmGroupId);

        BusinessResult<List<KarnottPlot>> LoadPlots(List<Guid> harvestYearIds, List<Guid> farmGroupIds);

        /// <summary>
        /// This is the only method here that returns a bare bool with no BusinessResult, so it
        /// carries no outcome beyond that answer.
        /// </summary>
        bool CheckAction(KarnottAction action);

        BusinessResult<LookupOperation> GetKarnottOperation();

        BusinessResult<KarnottSettings> GetSettings(Guid thirdId);

        BusinessResult<bool> HasRights(Guid thirdId);

        BusinessResult<string> GetSpacialReferenceSystemSrsId(Guid thirdId);
    }
}
