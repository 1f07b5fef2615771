using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Assistance;

namespace Lanlavik.PV.Core.Assistance
{
    /// <summary>Contract of InputAssistanceActionService: the assistance actions of the support screen (renaming a user
    /// or a farm group, thresholds, actions on another harvest year than their plot, deleting the phyto uses).</summary>
    public interface IInputAssistanceActionService
    {
        BusinessResult<AssistanceActionData> Load();

        BusinessResult UpdateUser(RenameUser data);

        BusinessResult UpdateFarmGroup(RenameFarmGroup data);

        BusinessResult UpdateThreshold(UpdateThreshold data);

        BusinessResult UpdateActionDomainSettings(UpdateActionThreshold data);

        BusinessResult<List<ActionOnError>> ListActionWithPlotsOnOtherHarvestYear();

        BusinessResult<bool> CheckAuthorizedAccess(string password);

        BusinessResult<int> DeleteAllPhytoUse();

        BusinessResult<int> GetTotalPhytoUseCount();
    }
}
