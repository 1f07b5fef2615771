/*
 * Deletes farm labor teams through an API client at a fixed relative path. The API result is
 * turned into a BusinessResult by the owning InputFarmLaborTeamModule, and each team's Name serves
 * as its display name in delete messages.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam
{
    public class FarmLaborTeamDeleteManager : EntityDeleteManager<Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView, Guid>
    {
        private readonly string _relativePath;
        private readonly IApiClientHelper<ApiFarmLaborTeam> _apiClientHelper;
        private readonly InputFarmLaborTeamModule _module;

        public FarmLaborTeamDeleteManager(UIListModule<Common.Third.FarmLaborTeam.FarmLaborTeam, FarmLaborTeamView> module, IApiClientHelper<ApiFarmLaborTeam> apiClientHelper, string relativePath) : base(module)
        {
            DeleteMessagesPath = "Core.Third.FarmLaborTeam";
            _apiClientHelper = apiClientHelper;
            // The module has to be an InputFarmLaborTeamModule, because the as cast yields null
            // otherwise and DeleteEntities relies on it for Convert.
            _module = module as InputFarmLaborTeamModule;
            _relativePath = relativePath;
        }

        protected override BusinessResult DeleteEntities(List<Guid> ids)
        {
            // A single id uses the single-entity delete. Any other count, including an empty list,
            // sends all ids under the parameter name "farmLaborTeamIds".
            var result = ids.Count == 1
                ? _apiClientHelper.Delete(_relativePath, ids[0])
                : _apiClientHelper.Delete(_relativePath, "farmLaborTeamIds", ids);
            return _module.Convert(result);
        }

        protected override string GetName(FarmLaborTeamView view)
        {
            return view.Name;
        }
    }
}
