/*
 * Declares loading, adding, updating and deleting of sheet business kinds, each returning a
 * BusinessResult. An update also carries the object business kinds to add, those to update and the
 * ids to remove, all in the same call with a filter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Config.SheetBusinessKind
{
    /// <summary>
    /// Contrat du service InputSheetBusinessKindService
    /// </summary>
    public interface IInputSheetBusinessKindService
    {
        /// <summary>
        /// Loading combines a filter, a LoadingLevel and an explicit list of ids to load.
        /// </summary>
        BusinessResult<SheetBusinessKindCollection> LoadSheetBusinessKinds(SheetBusinessKindFilter filter, LoadingLevel loadingLevel, List<Guid> idsToLoad);

        BusinessResult AddSheetBusinessKinds(SheetBusinessKindCollection sheetBusinessKinds);

        BusinessResult UpdateSheetBusinessKinds(SheetBusinessKindCollection sheetBusinessKinds, ObjectBusinessKindCollection addedObjectBusinessKinds, ObjectBusinessKindCollection updatedObjectBusinessKinds, List<Guid> deletedObjectBusinessKindIds, SheetBusinessKindFilter filter);

        BusinessResult DeleteSheetBusinessKinds(List<Guid> sheetBusinessKindIds);
    }
}
