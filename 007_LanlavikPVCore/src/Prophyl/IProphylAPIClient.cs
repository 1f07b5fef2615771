/*
 * Disposable client contract that obtains a login result from API infos, sends treatment data for
 * a list of results, and checks a token against its expiration time.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Prophyl;

namespace Lanlavik.PV.Core.Prophyl
{
  public interface IProphylAPIClient: IDisposable
  {
    BusinessResult<ProphylLoginResult> GetToken(ProphylApiInfos prophylApiInfos);
    BusinessResult<List<ProphylResult>> SendData(ProphylOutputTreatmentData prophylData, ProphylApiInfos prophylApiInfos);
    bool CheckToken(string token, DateTime tokenExpirationTime);
  }
}
