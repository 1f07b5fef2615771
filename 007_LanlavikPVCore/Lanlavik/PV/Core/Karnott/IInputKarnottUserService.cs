using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Karnott;

namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>
    /// Contrat du service de saisie des comptes Karnott des groupes de fermes
    /// </summary>
    public interface IInputKarnottUserService
    {
        BusinessResult SaveKarnottUser(KarnottUser karnottUser);

        BusinessResult<List<KarnottUser>> LoadKarnottUsers(List<Guid> farmGroupIds);

        BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds);

        BusinessResult CheckKarnottUser(KarnottUser karnottUser);
    }
}
