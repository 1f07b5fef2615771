using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.PV.Engine.eLMID.Contracts;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Engine.eLMID
{
    /// <summary>
    /// The eLMID sign-in each user keeps (PV.ElmidUser, through ElmidDalService), which the eLMID screen reads on opening
    /// and saves once eLMID accepted it.
    /// </summary>
    public class ElmidService : ServiceBase, IElmidService
    {
        public BusinessResult<ElmidUser> GetElmidUserLoginDatas(Guid userId)
        {
            return ElmidDalService.LoadElmidUser(userId);
        }

        public BusinessResult SaveElmidUserLoginDatas(ElmidUser elmidUser)
        {
            return ElmidDalService.SaveElmidUser(elmidUser);
        }
    }
}
