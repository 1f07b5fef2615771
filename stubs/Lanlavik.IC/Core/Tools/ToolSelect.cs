// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolSelect: selects geometries of the active sheet
// (by the user's clicks on the map, or by the code), keeps them in the content's selection and tells what changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolSelect : Tool, IDisposable
    {
        private readonly MapEngineRef _content;

        public ToolSelect(MapEngineRef content)
        {
            _content = content;
            Active = true;
        }

        /// <summary>A select tool of the caller's on the content of that manager (to add to it with <see cref="ToolManager.Add"/>).</summary>
        public ToolSelect(ToolManager toolManager)
            : this(toolManager.Content)
        {
        }

        /// <summary>Which geometries the tool may select; null: all. The others are passed over by its selections and clicks.</summary>
        public Func<GeometryRef, bool> Selectable { get; set; }

        /// <summary>Whether the geometries the tool selects are drawn over the others.</summary>
        public bool SelectAlwaysOnTop
        {
            get => _content.Selection.AlwaysOnTop;
            set => _content.Selection.AlwaysOnTop = value;
        }

        /// <summary>Whether the geometry under the cursor is drawn over the others.</summary>
        public bool FlyOverAlwaysOnTop { get; set; }

        /// <summary>Whether a click selects only the topmost selectable geometry under the cursor.</summary>
        public bool TopOnly { get; set; }

        /// <summary>The geometries under a click on the map, and how many clicks it took.</summary>
        public class ClickEventArgs : EventArgs
        {
            public ClickEventArgs(List<Guid> ids, int clickCount)
            {
                Ids = ids;
                ClickCount = clickCount;
            }

            public List<Guid> Ids { get; }

            public int ClickCount { get; }
        }

        /// <summary>The key selecting every geometry of the active sheet; <see cref="Keys.None"/>: none.</summary>
        public Keys SelectAllKey { get; set; } = Keys.A;

        /// <summary>A key pressed on the map: the select-all key selects every geometry of the active sheet.</summary>
        public void OnKeyDown(Keys key)
        {
            if (Active && key != Keys.None && key == SelectAllKey && _content.Map.ActiveSheet != null)
                Select(_content.Map.ActiveSheet.Select(item => item.Id).ToList());
        }

        /// <summary>Raised when geometries are selected or unselected.</summary>
        public event EventHandler<SelectEventArgs> SelectionChanged;

        /// <summary>Raised when the user clicks on the map while the tool is active.</summary>
        public event EventHandler<ClickEventArgs> Click;

        public IEnumerable<Guid> GetSelectedGeometriesId() => _content.Selection.Select(item => item.Id).ToList();

        public bool IsSelected(Guid id) => _content.Selection.Contains(id);

        /// <summary>The aspect the selected geometries are drawn over with.</summary>
        public Representation.AspectOver SelectAspect { get; private set; }

        /// <summary>The aspect the geometry under the cursor is drawn over with.</summary>
        public Representation.AspectOver FlyOverAspect { get; private set; }

        public void SetSelectAspect(Representation.AspectOver aspect) => SelectAspect = aspect;

        public void SetFlyOverAspect(Representation.AspectOver aspect) => FlyOverAspect = aspect;

        public void Select(Guid id) => Update(new[] { id }, Enumerable.Empty<Guid>(), true);

        public void Select(IEnumerable<Guid> ids) => Update(ids, Enumerable.Empty<Guid>(), true);

        public void Unselect(IEnumerable<Guid> ids) => Update(Enumerable.Empty<Guid>(), ids, true);

        public void UnselectAll() => Update(Enumerable.Empty<Guid>(), GetSelectedGeometriesId(), true);

        /// <summary>
        /// Selects <paramref name="select"/> and unselects <paramref name="unselect"/>, ids of geometries of the active
        /// sheet (ids it does not hold are passed over); <see cref="SelectionChanged"/> is raised when
        /// <paramref name="raiseEvent"/> is true and the selection changed.
        /// </summary>
        public void Update(IEnumerable<Guid> select, IEnumerable<Guid> unselect, bool raiseEvent)
        {
            SheetRef sheet = _content.Map.ActiveSheet;
            List<GeometryRef> toSelect = sheet == null ? new List<GeometryRef>() : select.Select(sheet.Get).Where(item => item != null && (Selectable == null || Selectable(item))).ToList();
            List<GeometryRef> toUnselect = unselect.Select(id => _content.Selection.FirstOrDefault(item => item.Id == id)).Where(item => item != null).ToList();
            (List<Guid> selected, List<Guid> unselected) = _content.Selection.Update(toSelect, toUnselect);
            if (raiseEvent && (selected.Count != 0 || unselected.Count != 0))
                SelectionChanged?.Invoke(this, new SelectEventArgs(selected, unselected));
        }

        /// <summary>A click of the user on the geometries of those ids (topmost first): those the tool may not select are
        /// passed over.</summary>
        public void OnClick(List<Guid> ids, int clickCount)
        {
            if (!Active)
                return;
            SheetRef sheet = _content.Map.ActiveSheet;
            if (Selectable != null)
                ids = ids.Where(id => sheet?.Get(id) is GeometryRef item && Selectable(item)).ToList();
            Click?.Invoke(this, new ClickEventArgs(ids, clickCount));
        }

        /// <summary>The tool keeps nothing to release but its handlers, dropped here.</summary>
        public void Dispose()
        {
            SelectionChanged = null;
            Click = null;
        }
    }
}
