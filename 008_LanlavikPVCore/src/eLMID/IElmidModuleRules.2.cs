/*
 * Rules for eLMID authentication: checking a user's authentication data, then deriving the API
 * result from that check and a user view.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.PV.Core.eLMID.InputElmidUser;

namespace Lanlavik.PV.Core.eLMID
{
    public interface IElmidModuleRules
    {
        BusinessResult<bool> CheckAuthentificationDatas(ElmidUser elmidUser);

        BusinessResult<bool> ComputeAuthenticateResultFromElmidApi(BusinessResult<bool> checkAuthentResult, ElmidUserView elmidUser);
    }
}
