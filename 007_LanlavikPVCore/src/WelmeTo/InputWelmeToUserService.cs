/*
 * Exposes WelmeToUser operations as a service. Each of its four methods hands its argument
 * unchanged to WelmeToUserDalService and returns that call's BusinessResult as it is, adding no
 * checks, state or error handling of its own.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.WelmeTo;

namespace Lanlavik.PV.Core.WelmeTo
{
    public class InputWelmeToUserService : ServiceBase, IInputWelmeToUserService
    {
        public BusinessResult SaveWelmeToUser(WelmeToUser welmeToUser)
        {
            return WelmeToUserDalService.SaveWelmeToUser(welmeToUser);
        }

        public BusinessResult<List<WelmeToUser>> LoadWelmeToUsers(List<Guid> farmGroupIds)
        {
            return WelmeToUserDalService.LoadWelmeToUsers(farmGroupIds);
        }

        /// <summary>
        /// Because the result is a HashSet, it holds each id at most once, whatever duplicates the
        /// input list carries.
        /// </summary>
        public BusinessResult<HashSet<Guid>> GetConnectedFarmGroupIds(List<Guid> farmGroupIds) 
        {
            return WelmeToUserDalService.GetConnectedFarmGroupIds(farmGroupIds);
        }

        public BusinessResult CheckWelmeToUser(WelmeToUser welmeToUser)
        {
            return WelmeToUserDalService.CheckWelmeToUser(welmeToUser);
        }
    }
}
