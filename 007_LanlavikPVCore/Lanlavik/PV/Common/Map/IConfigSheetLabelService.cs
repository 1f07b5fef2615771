using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>Variables shown in the labels of a sheet of a map: load, update and delete.</summary>
    public interface IConfigSheetLabelService
    {
        SheetLabelCollection LoadSheetLabels(MapKind mapKind, Guid sheetId, out BusinessResult businessResult);

        void UpdateSheetLabels(MapKind mapKind, Guid sheetId, SheetLabelCollection sheetLabels, out BusinessResult businessResult);

        void DeleteSheetLabel(Lanlavik.Progiciel.Data.Connect connection, List<Guid> mapCategorySheetIds);

        void DeleteSheetLabelForUser(Lanlavik.Progiciel.Data.Connect connection, List<Guid> thirdIds);
    }
}
