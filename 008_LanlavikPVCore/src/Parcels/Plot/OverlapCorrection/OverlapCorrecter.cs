/*
 * Drives overlap correction of parcel geometries on a map sheet, using GeometryOverlapCorrecter
 * for the geometry work and the MapEngine's ToolManager to read and reload map objects. Start
 * creates a separate overlap sheet next to SheetId and copies each item's sheet geometry into
 * Original and Corrected. It then snaps and nodes the Corrected shapes and runs Update. Update
 * feeds the Corrected shapes and the selection into the correcter, stores each item's Proposed
 * shape and CorrectionStates, and redraws the overlap sheet. Correct copies Proposed into
 * Corrected and reloads those map objects, while Uncorrect and UncorrectAll restore Original; Stop
 * deletes the overlap sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.IC.Common.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
    public class OverlapCorrecter
    {
        #region Fields

        private readonly GeometryOverlapCorrecter _correcter;
        /// <summary>
        /// These ids are new for each instance, so every correcter draws into its own overlap sheet
        /// and object.
        /// </summary>
        private readonly Guid _overlapSheetId;
        private readonly Guid _overlapId;
        private GeometryBase _overlap;
        /// <summary>
        /// False means the overlap sheet must be reloaded by UpdateOverlap; Start, Correct,
        /// Uncorrect and UncorrectAll set it to false.
        /// </summary>
        private Boolean _overlapValid;

        #endregion

        #region Properties

        public MapEngine MapEngine { get; set; }

        /// <summary>
        /// Dereferences MapEngine directly, so it throws if MapEngine is null.
        /// </summary>
        public ToolManager ToolManager
        {
            get { return this.MapEngine.ToolManager; }
        }

        public Guid SheetId { get; set; }

        public IList<IOverlapCorrectable> Items { get; set; }

        public Int32 CorrectedCount { get; private set; }

        public Guid AspectUncorrectedId { get; set; }

        public Guid AspectCorrectedId { get; set; }

        public Guid AspectOverlapId { get; set; }

        #endregion

        #region Internal

        public OverlapCorrecter()
        {
            _correcter = new GeometryOverlapCorrecter();
            _overlapSheetId = Guid.NewGuid();
            _overlapId = Guid.NewGuid();
        }

        /// <summary>
        /// Returns the views whose geometry overlaps at least one other given view; every item is
        /// marked selected, and empty input returns an empty list before any geometry work.
        /// </summary>
        public List<IMapObjectView> GetCorrectables(IEnumerable<IMapObjectView> items)
        {
            List<IMapObjectView> result = new List<IMapObjectView>();
            ToolIO io = this.ToolManager.IO;
            _correcter.Items.Clear();
            foreach (IMapObjectView m in items)
            {
                GeometryOverlapCorrecter.Item item = new GeometryOverlapCorrecter.Item();
                item.Source = io.GetGeometryRef(this.SheetId, m.MapObjectId).Geometry.Clone();
                item.IsSelected = true;
                item.Tag = m;
                _correcter.Items.Add(item);
            }

            if (_correcter.Items.Count == 0)
            {
                return result;
            }

            // Must run before Prepare, which loads these Source geometries into the correcter.
            SnapAndNode(_correcter.Items.Select(item => item.Source).ToList());
            _correcter.Prepare();
            // The returned geometry is ignored; only the IsOverlapping flags it sets are used
            // below.
            _correcter.FindOverlapping();
            foreach (GeometryOverlapCorrecter.Item item in _correcter.Items)
            {
                if (item.IsOverlapping)
                {
                    result.Add((IMapObjectView)item.Tag);
                }
            }

            return result;
        }

        /// <summary>
        /// Order matters: the overlap sheet must exist before Update loads into it, and InitItems
        /// must fill Corrected before Node and Update read it.
        /// </summary>
        public void Start()
        {
            _overlapValid = false;
            CreateOverlapSheet();
            this.InitItems();
            this.Node();
            this.Update();
        }

        public void Stop()
        {
            DeleteOverlapSheet();
        }

        /// <summary>
        /// Applies each non-Corrected item's Proposed shape; State and Proposed are recomputed only
        /// by Update, not here.
        /// </summary>
        public void Correct()
        {
            foreach (IOverlapCorrectable item in this.Items)
            {
                if (item.State == CorrectionStates.Corrected)
                {
                    continue;
                }

                // Updated is set only when the shape actually changes, and never for Impossible
                // items; once true it stays true until Uncorrect clears it.
                if ((item.State != CorrectionStates.Impossible) && (!item.Updated) && (!GeometryEquals.Equivalent(item.Corrected, item.Proposed)))
                {
                    item.Updated = true;
                }

                // Impossible items are written back too, and for them Proposed equals their
                // current shape, as set in Update.
                item.Corrected = item.Proposed.Clone();
                this.UpdateGeometry(item);
                _overlapValid = false;
            }

            if (this.Items.Any(item => item.State == CorrectionStates.Impossible))
            {
                Node();
            }
        }

        public void Uncorrect()
        {
            // The Where query is lazy: Any evaluates it and the loop in Uncorrect(items) evaluates
            // it again, and the filter on each item runs before that item's Updated flag is
            // cleared.
            IEnumerable<IOverlapCorrectable> items = this.Items.Where(item => item.IsSelected && item.Updated);
            if (!items.Any())
            {
                return;
            }

            Uncorrect(items);
            // Unlike UncorrectAll, this path snaps and nodes the Corrected shapes again
            // afterwards.
            Node();
            _overlapValid = false;
        }

        public void UncorrectAll()
        {
            IEnumerable<IOverlapCorrectable> items = this.Items.Where(item => item.Updated);
            if (!items.Any())
            {
                return;
            }

            Uncorrect(items);
            _overlapValid = false;
        }

        /// <summary>
        /// Clearing Updated also makes UpdateGeometry restore the original label position.
        /// </summary>
        private void Uncorrect(IEnumerable<IOverlapCorrectable> items)
        {
            foreach (IOverlapCorrectable item in items)
            {
                item.Corrected = item.Original.Clone();
                item.Updated = false;
                this.UpdateGeometry(item);
            }
        }

        /// <summary>
        /// Rebuilds the correcter items in the same order as Items, and each Tag maps back to its
        /// IOverlapCorrectable.
        /// </summary>
        public void Update()
        {
            _correcter.Items.Clear();
            foreach (IOverlapCorrectable item0 in this.Items)
            {
                GeometryOverlapCorrecter.Item item = new GeometryOverlapCorrecter.Item();
                item.Tag = item0;
                item.Source = item0.Corrected;
                item.IsSelected = item0.IsSelected;
                _correcter.Items.Add(item);
            }

            _correcter.Prepare();
            // FindOverlapping must run before Execute: it sets the IsOverlapping flags read below
            // and returns the geometry that UpdateOverlap draws.
            _overlap = _correcter.FindOverlapping();
            _correcter.Execute();
            foreach (GeometryOverlapCorrecter.Item item in _correcter.Items)
            {
                IOverlapCorrectable item0 = (IOverlapCorrectable)item.Tag;
                CorrectionStates st = item0.State;
                // A MultiPolygon result means the item would end up in several polygons, so it
                // becomes Impossible and keeps its current shape as the proposal.
                if (item.Result is MultiPolygon)
                {
                    item0.State = CorrectionStates.Impossible;
                    item0.Proposed = item0.Corrected.Clone();
                }
                else
                {
                    item0.Proposed = item.Result;
                    // An item that overlaps another becomes Uncorrected with the extracted shape
                    // proposed, and one that overlaps nothing becomes Corrected, so Correct later
                    // skips it.
                    if (item.IsOverlapping)
                    {
                        item0.State = CorrectionStates.Uncorrected;
                    }
                    else
                    {
                        item0.State = CorrectionStates.Corrected;
                    }
                }

                item0.CorrectedArea = item0.Proposed.Area();
                // The aspect is reassigned only when the state differs from the one held before
                // this call.
                if (st != item0.State)
                {
                    UpdateGeometryAspect(item0);
                }
            }

            this.CorrectedCount = this.Items.Count(item => item.State == CorrectionStates.Corrected);
            // Redraws the overlap sheet only when _overlapValid is false.
            this.UpdateOverlap();
        }

        #endregion

        #region Private

        private void InitItems()
        {
            // Per item, captures Original, its label position, and a separate Corrected clone of
            // Original.
            SheetRef sheet = this.MapEngine.Content.Map.Sheets.Get(this.SheetId);
            foreach (IOverlapCorrectable item in this.Items)
            {
                GeometryRef r = sheet.Get(item.MapObjectId);
                item.Original = r.Geometry.Clone();
                item.OriginalLabelPosition = r.LabelPosition;
                item.Corrected = item.Original.Clone();
            }
        }

        private void Node()
        {
            // The list is discarded, so only changes made to the Corrected geometry objects
            // themselves persist.
            SnapAndNode(this.Items.Select(item => item.Corrected).ToList());
        }

        private static void SnapAndNode(IList<GeometryBase> geometries)
        {
            // Snapping, then noding, then spike removal on each geometry, all run on the same list
            // in that order.
            Snapper snapper = new Snapper();
            snapper.Geometries = geometries;
            snapper.Tolerance = 1e-06;
            snapper.Execute();
            Noder noker = new Noder();
            noker.Geometries = geometries;
            noker.Execute();
            SpikesRemover spike = new SpikesRemover();
            foreach (GeometryBase g in geometries)
            {
                g.Accept(spike);
            }
        }

        /// <summary>
        /// Replaces the map object by unloading it and loading a new GeoObject with Corrected,
        /// copying aspect, label style, a cloned label and label visibility from the old one.
        /// </summary>
        private void UpdateGeometry(IOverlapCorrectable item)
        {
            ToolIO io = this.ToolManager.IO;
            GeoObject go = io.GetGeometryRef(this.SheetId, item.MapObjectId);
            GeoObject newGo = new GeoObject(item.MapObjectId, item.Corrected);
            newGo.IdAspect = go.IdAspect;
            newGo.IdLabelStyle = go.IdLabelStyle;
            newGo.Label = (Label)go.Label.Clone();
            newGo.LabelVisible = go.LabelVisible;
            // Selection is read before the unload and reapplied to the reloaded GeometryRef
            // afterwards.
            Boolean wasSelected = this.MapEngine.Content.Selection.Contains(item.MapObjectId);
            io.UnloadGeometries(this.SheetId, item.MapObjectId.Yield());
            io.LoadGeometry(this.SheetId, newGo);
            if (wasSelected)
            {
                this.MapEngine.Content.Selection.Update(this.MapEngine.Content.Map.Sheets.Get(this.SheetId).Get(item.MapObjectId).Yield(), Enumerable.Empty<GeometryRef>());
            }

            // Only items that are not Updated get their original label position back.
            if (!item.Updated)
            {
                this.MapEngine.Content.Map.Sheets.Get(this.SheetId).Get(item.MapObjectId).LabelPosition = item.OriginalLabelPosition;
            }
        }

        private void UpdateOverlap()
        {
            if (_overlapValid)
            {
                return;
            }

            ToolIO io = this.ToolManager.IO;
            // Unloads the whole overlap sheet so it holds only the single overlap object under
            // _overlapId.
            io.UnloadSheet(_overlapSheetId);
            GeoObject go = new GeoObject(_overlapId, _overlap);
            go.IdAspect = this.AspectOverlapId;
            io.LoadGeometry(_overlapSheetId, go);
            _overlapValid = true;
        }

        private void UpdateGeometryAspect(IOverlapCorrectable item)
        {
            ToolAspect aspect = this.ToolManager.Aspect;
            Guid aspectId;
            // Impossible and Uncorrected share the uncorrected aspect; any other state throws.
            switch (item.State)
            {
                case CorrectionStates.Impossible:
                    aspectId = this.AspectUncorrectedId;
                    break;
                case CorrectionStates.Uncorrected:
                    aspectId = this.AspectUncorrectedId;
                    break;
                case CorrectionStates.Corrected:
                    aspectId = this.AspectCorrectedId;
                    break;
                default:
                    throw new NotImplementedException();
            }

            aspect.Affect(this.SheetId, item.MapObjectId, aspectId);
        }

        private void CreateOverlapSheet()
        {
            ToolSheet sheet = this.ToolManager.Sheet;
            sheet.Add(_overlapSheetId);
            // Places the overlap sheet at the working sheet's index and gives it that sheet's
            // aspect.
            sheet.MoveSheet(_overlapSheetId, sheet.GetSheetIndex(this.SheetId));
            sheet.SetAspect(_overlapSheetId, sheet.GetAspect(this.SheetId));
        }

        private void DeleteOverlapSheet()
        {
            this.ToolManager.Sheet.Delete(_overlapSheetId);
        }

        #endregion
    }
}
