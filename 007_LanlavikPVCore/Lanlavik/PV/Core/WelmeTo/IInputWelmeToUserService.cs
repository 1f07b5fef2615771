using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.WelmeTo;

namespace Lanlavik.PV.Core.WelmeTo
{
    /// <summary>
    /// Contrat du service de saisie des comptes WelmeTo des groupes de fermes
    /// </summary>
    public interface IInputWelmeToUserService
    {
        BusinessResult SaveWelmeToUser(WelmeToUser welmeToUser);

        BusinessResult<List<WelmeToUser>> LoadWelmeToUsers(List<Guid> farmGroupIds);

        BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds);

        BusinessResult CheckWelmeToUser(WelmeToUser welmeToUser);
    }
}
