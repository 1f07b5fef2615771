// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolGeometryOrder: moves geometries of a sheet in its
// drawing order (to the back, to the front, or just behind another geometry).
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolGeometryOrder : Tool
    {
        private readonly MapEngineRef _content;

        public ToolGeometryOrder(MapEngineRef content)
        {
            _content = content;
        }

        /// <summary>Draws those geometries first (under the others).</summary>
        public void MoveBack(Guid sheetId, IEnumerable<Guid> ids) => _content.Map.Sheets.Get(sheetId)?.MoveInOrder(ids, 0);

        /// <summary>Draws those geometries last (over the others).</summary>
        public void MoveFront(Guid sheetId, IEnumerable<Guid> ids) => _content.Map.Sheets.Get(sheetId)?.MoveInOrder(ids, int.MaxValue);

        /// <summary>Draws those geometries just before the reference one (under it).</summary>
        public void MoveBackOf(Guid sheetId, Guid referenceId, IEnumerable<Guid> ids)
        {
            SheetRef sheet = _content.Map.Sheets.Get(sheetId);
            if (sheet == null || !sheet.Contains(referenceId))
                return;
            sheet.MoveInOrder(ids, referenceId);
        }
    }
}
