/*
 * Contract loading upgrade parameters inside a BusinessResult.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Upgrade
{
  public interface IUpgradeDatabaseDalService
  {
    BusinessResult<UpgradeParams> GetUpgradeParams();
  }
}
