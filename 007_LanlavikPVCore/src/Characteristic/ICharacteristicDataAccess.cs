/*
 * Declares the data-access contract for characteristics: a name clash check within a Concept,
 * system and usage flags per identifier, listing names, and returning which given identifiers or
 * items do not exist.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Characteristic
{
  public interface ICharacteristicDataAccess
  {
    bool IsExistingWithSameNameAndDifferentId(System.Guid characId, string characName, Concept concept);
    Dictionary<System.Guid, bool> IsSystem(IEnumerable<System.Guid> ids);
    Dictionary<System.Guid, bool> IsUsed(IEnumerable<System.Guid> ids);

    BusinessResult<List<string>> GetCharacteristicsName(Concept concept);

    BusinessResult<HashSet<System.Guid>> AreItemListUnexisting(IList<Common.Characteristic.DataCharacteristic> dataCharacteristics);
    BusinessResult<HashSet<System.Guid>> AreUnexisting(IEnumerable<System.Guid> characteristicIds);
  }
}
