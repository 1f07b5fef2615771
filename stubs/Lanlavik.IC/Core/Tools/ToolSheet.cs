// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolSheet: the sheets of the map, and which one is
// active (the one the tools work on).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolSheet : INotifyPropertyChanged
    {
        private readonly MapEngineRef _content;

        public ToolSheet(MapEngineRef content)
        {
            _content = content;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Id of the active sheet; changing it clears the selection, which holds geometries of one sheet.</summary>
        public Guid ActiveSheetId
        {
            get => _content.Map.ActiveSheetId;
            set
            {
                if (_content.Map.ActiveSheetId == value)
                    return;
                _content.Selection.Update(Enumerable.Empty<GeometryRef>(), _content.Selection.ToList());
                _content.Map.ActiveSheetId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActiveSheetId)));
            }
        }

        /// <summary>Whether the active sheet is drawn over the others.</summary>
        public bool ActiveSheetAlwaysOnTop { get; set; }

        /// <summary>Walks the sheets the filter takes, in the drawing order.</summary>
        public SheetIterator GetSheetIterator(SheetFilter filter) => new SheetIterator(_content.Map.Sheets.Where(filter.Accepts));

        public IEnumerable<Guid> GetSheetsIds() => _content.Map.Sheets.Select(sheet => sheet.Id).ToList();

        /// <summary>Takes the sheet out of the map; when it was the active one, no sheet is active.</summary>
        public void Delete(Guid id)
        {
            if (ActiveSheetId == id)
                ActiveSheetId = Guid.Empty;
            _content.Map.Sheets.Delete(id);
        }

        /// <summary>Adds an empty sheet of that id to the map (or gives the one it has).</summary>
        public SheetRef Add(Guid id) => _content.Map.Sheets.Add(id);

        /// <summary>The place of the sheet in the drawing order; -1 when the map has none of that id.</summary>
        public int GetSheetIndex(Guid id) => _content.Map.Sheets.Select(sheet => sheet.Id).ToList().IndexOf(id);

        /// <summary>The aspect the objects of the sheet naming none are drawn with (empty for none, or no such sheet).</summary>
        public Guid GetAspect(Guid id) => _content.Map.Sheets.Get(id)?.IdAspect ?? Guid.Empty;

        /// <summary>Draws the objects of the sheet naming no aspect with that one.</summary>
        public void SetAspect(Guid id, Guid aspectId)
        {
            SheetRef sheet = _content.Map.Sheets.Get(id);
            if (sheet != null)
                sheet.IdAspect = aspectId;
        }

        /// <summary>Moves the sheet to that place in the drawing order.</summary>
        public void MoveSheet(Guid id, int index) => _content.Map.Sheets.Move(id, index);

        /// <summary>How opaque the sheet is drawn, 0 (not seen) to 255 (opaque).</summary>
        public void SetOpacity(Guid id, byte opacity)
        {
            SheetRef sheet = _content.Map.Sheets.Get(id);
            if (sheet != null)
                sheet.Opacity = opacity;
        }

        public void SetVisible(Guid id, bool isVisible)
        {
            SheetRef sheet = _content.Map.Sheets.Get(id);
            if (sheet != null)
                sheet.IsVisible = isVisible;
        }
    }
}
