/*
 * Passes the string parameter to DocumentDalService.GetOrCreateAccount without a connection, lets
 * MobileServiceExt.CheckBr examine the business result, then returns the account Guid.
 */
using Lanlavik.Data;
using Lanlavik.PV.Core.Document;
using System;

namespace Lanlavik.PV.Core.Mobility
{
    public class GetOrCreateAccountPfd : MobileServiceBase<string, Guid>
    {
        public override Guid Run(string param)
        {
            BusinessResult br = new BusinessResult();
            Guid guid = DocumentDalService.GetOrCreateAccount(param, connect: null, br);
            MobileServiceExt.CheckBr(br);
            return guid;
        }
    }
}
