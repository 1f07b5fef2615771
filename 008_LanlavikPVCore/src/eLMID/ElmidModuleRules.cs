/*
 * Holds the credential rules for the eLMID wizard. The first checks that login and password are
 * filled before any API call, and the second turns the API's answer into field errors. Both start
 * with Value true and set it to false while adding errors, so callers test Value to decide whether
 * to go on.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.Data;
using Lanlavik.PV.Core.eLMID.InputElmidUser;

namespace Lanlavik.PV.Core.eLMID
{
    public class ElmidModuleRules : IElmidModuleRules
    {
        public BusinessResult<bool> CheckAuthentificationDatas(ElmidUser elmidUser)
        {
            BusinessResult<bool> checkResult = new BusinessResult<bool>() { Value = true };
            // Each field is checked on its own, so a login and password both empty give two
            // errors.
            if (Lanlavik.StringHelper.IsNullOrEmpty(elmidUser.Login))
            {
                checkResult.AddError(() => elmidUser.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.eLMID.Message.EmptyAuthentificationValue");
                checkResult.Value = false;
            }
            if (Lanlavik.StringHelper.IsNullOrEmpty(elmidUser.Password))
            {
                checkResult.AddError(() => elmidUser.Password, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.eLMID.Message.EmptyAuthentificationValue");
                checkResult.Value = false;
            }
            return checkResult;
        }

        public BusinessResult<bool> ComputeAuthenticateResultFromElmidApi(BusinessResult<bool> checkAuthentResult, ElmidUserView elmidUser)
        {
            BusinessResult<bool> checkResult = new BusinessResult<bool>() { Value = true };
            // Only Value of the API result is read, and its own errors are not copied in.
            if (!checkAuthentResult.Value)
            {
                checkResult.AddError(() => elmidUser.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.eLMID.Message.WrongIdentification");
                checkResult.AddError(() => elmidUser.Password, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.eLMID.Message.WrongIdentification");
                checkResult.Value = false;
            }
            return checkResult;
        }
    }
}
