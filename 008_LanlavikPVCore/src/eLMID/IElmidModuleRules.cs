/*
 * Contract for the wizard's credential checks, so ElmidModule can use ElmidModuleRules or any
 * implementation assigned to its ElmidModuleRules property.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.Data;
using Lanlavik.PV.Core.eLMID.InputElmidUser;

namespace Lanlavik.PV.Core.eLMID
{
    public interface IElmidModuleRules
    {

        BusinessResult<bool> CheckAuthentificationDatas(ElmidUser elmidUser);

        BusinessResult<bool> ComputeAuthenticateResultFromElmidApi(BusinessResult<bool> checkAuthentRulesResult, ElmidUserView elmidUser);

    }
}
