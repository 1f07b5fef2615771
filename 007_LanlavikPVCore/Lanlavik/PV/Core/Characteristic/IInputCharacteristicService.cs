/*
 * Declares characteristic operations: add, update and delete scoped by a Concept, filtered
 * loading, a count of referential data, and lookup of item-list variables. Every member except the
 * count returns a BusinessResult, so outcomes come back as results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Characteristic
{
    /// <summary>
    /// Contrat du service InputCharacteristicService
    /// </summary>
    public interface IInputCharacteristicService
    {
        BusinessResult Add(Concept concept, IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics);

        BusinessResult Delete(Concept concept, IEnumerable<Guid> ids);

        int CountReferentialData();

        BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> Load(CharacteristicFilter filter);

        BusinessResult Update(Concept concept, IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics);

        /// <summary>
        /// Takes a dictionary from Guid to bool, so each characteristic id can appear only once per
        /// call.
        /// </summary>
        BusinessResult UpdateCharacteristicsVisibilityInMaster(Dictionary<Guid, bool> characteristicsVisibility);

        BusinessResult<List<LookupItemListVariable>> LoadItemListVariables(LookupCharacteristicValueFilter filter);
    }
}
