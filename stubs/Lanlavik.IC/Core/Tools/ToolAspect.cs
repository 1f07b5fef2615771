// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolAspect: gives geometries of a sheet another aspect
// (their shape, label and place in the drawing order kept).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolAspect : Tool
    {
        private readonly MapEngineRef _content;

        public ToolAspect(MapEngineRef content)
        {
            _content = content;
        }

        /// <summary>Gives the geometries of those ids on that sheet the aspect; ids the sheet does not hold are passed over.</summary>
        public void Affect(Guid sheetId, IEnumerable<Guid> ids, Guid aspectId)
        {
            SheetRef sheet = _content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            foreach (Guid id in ids)
            {
                GeometryRef geometry = sheet.Get(id);
                if (geometry == null)
                    continue;
                GeoObject geoObject = geometry.Get();
                geoObject.IdAspect = aspectId;
                sheet.Add(geoObject);
            }
        }

        public void Affect(Guid sheetId, Guid id, Guid aspectId) => Affect(sheetId, new[] { id }, aspectId);

        /// <summary>The ids of the aspects of the map.</summary>
        public IEnumerable<Guid> GetAspectIds() => _content.Aspects.Select(aspect => aspect.Id).ToList();

        /// <summary>Adds an aspect of that id, with no look yet (or leaves the one there is).</summary>
        public void Create(Guid id)
        {
            if (!_content.Aspects.Contains(id))
                _content.Aspects.Add(id);
        }

        /// <summary>Walks the aspects of those ids the map has, in that order.</summary>
        public AspectIterator GetAspectIterator(IEnumerable<Guid> ids) => new AspectIterator(ids.Select(_content.Aspects.Find).Where(aspect => aspect != null));
    }
}
