/*
 * Hands the tuple's string and Guid, in that order, to DocumentDalService.GenerateToken and
 * returns the token it produces.
 */
using Lanlavik.PV.Core.Document;
using System;

namespace Lanlavik.PV.Core.Mobility
{
    public class GenerateTokenPfd : MobileServiceBase<Tuple<string, Guid>, string>
    {
        public override string Run(Tuple<string, Guid> param)
        {
            return DocumentDalService.GenerateToken(param.Item1, param.Item2);
        }
    }
}
