/*
 * Splits a list of possibly overlapping geometries into corrected shapes, with the caller deciding
 * which items are selected. Callers fill Items, then call Prepare, which loads every Source into
 * the DelaunayCpg and builds the set of selected indices. They then call FindOverlapping and
 * Execute, and each one asks DelaunayCpg.Extract for a geometry, passing a predicate over sets of
 * item indices. Execute gives each unselected item the sets that contain it and no selected index.
 * It hands the selected items' own pieces, plus the part shared by selected items, to
 * NeighborAbsorbtion, whose output becomes their Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections;
using Lanlavik.IC.Core.Geometries.Operations;

namespace Lanlavik.PV.Core.Parcels.Plot.OverlapCorrection
{
    public class GeometryOverlapCorrecter
    {
        #region Fields

        /// <summary>
        /// Holds the geometries in the same order as Items, so an index i in the sets passed to the
        /// predicates refers to Items[i].
        /// </summary>
        private DelaunayCpg _cpg;
        private NeighborAbsorbtion _absorb;
        /// <summary>
        /// Indices of the selected items, rebuilt by Prepare starting from _cpg.EmptySet; Execute
        /// reads it, so Prepare must run first.
        /// </summary>
        private TreeSet<Int32> _selected;

        #endregion

        #region Public

        /// <summary>
        /// One input/output record: the caller sets Source, IsSelected and Tag; Prepare clears
        /// IsOverlapping, FindOverlapping sets it, and Execute writes Result.
        /// </summary>
        public class Item
        {
            #region Properties

            public IC.Core.Geometries.GeometryBase Source { get; set; }

            public Boolean IsSelected { get; set; }

            /// <summary>
            /// Never read by this class; it is carried so callers can map each result back to their
            /// own object.
            /// </summary>
            public Object Tag { get; set; }

            public IC.Core.Geometries.GeometryBase Result { get; set; }

            public Boolean IsOverlapping { get; set; }

            #endregion
        }

        #endregion

        #region Properties

        public List<Item> Items { get; private set; }

        #endregion

        public GeometryOverlapCorrecter()
        {
            Items = new List<Item>();
            _cpg = new DelaunayCpg();
            _cpg.Geometries = new List<IC.Core.Geometries.GeometryBase>();
            _absorb = new NeighborAbsorbtion();
        }

        #region Internal

        public void Prepare()
        {
            // Clears the geometries of any earlier run so that indices restart at zero and match
            // Items.
            _cpg.Geometries.Clear();
            _selected = _cpg.EmptySet;
            for (Int32 i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                _cpg.Geometries.Add(item.Source);
                if (item.IsSelected)
                {
                    // Add returns the set to keep, so its result is assigned back.
                    _selected = _selected.Add(i);
                }

                // Reset here because DetectOverlapPredicate only ever sets the flag to true.
                item.IsOverlapping = false;
            }

            _cpg.Prepare();
        }

        public IC.Core.Geometries.GeometryBase FindOverlapping()
        {
            // The predicate marks, as a side effect, every item that appears in a set of two or
            // more indices.
            return _cpg.Extract(Memoize(DetectOverlapPredicate));
        }

        public void Execute()
        {
            // Accepts only sets that hold at least two selected indices; the result is used only
            // when some item is selected.
            IC.Core.Geometries.GeometryBase a = _cpg.Extract(Memoize(set => { return OverlapSelectedPredicate(set, _selected); }));
            _absorb.Geometries.Clear();
            for (Int32 i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                if (!item.IsSelected)
                {
                    // For example, with items 0 and 1 selected and item 2 unselected, item 2
                    // accepts the set {2} but not {1,2}; nothing later changes this Result.
                    IC.Core.Geometries.GeometryBase x = _cpg.Extract(Memoize(set => { return UnselectedExtractPredicate(set, _selected, i); }));
                    item.Result = x;
                }
                else
                {
                    // In the same example, item 0 accepts {0} and {0,2} but not {0,1}, because
                    // only the item itself may be a selected member.
                    IC.Core.Geometries.GeometryBase y = _cpg.Extract(Memoize(set => { return SelectedExtractPredicate(set, _selected, i); }));
                    _absorb.Geometries.Add(y);
                }
            }

            if (_absorb.Geometries.Count == 0)
            {
                return;
            }

            // The shared part goes last and its index is passed to Prepare, which keeps positions
            // 0 to n-1 for the selected items' pieces.
            _absorb.Geometries.Add(a);
            _absorb.Prepare(_absorb.Geometries.Count - 1);
            _absorb.AbsorbUniqueNeighbor();
            _absorb.AbsorbSmallParts();
            _absorb.AbsorbSplit();
            _absorb.AbsorbAll();
            Int32 j = 0;
            // Reads results back by position: the j-th selected item gets the j-th geometry added
            // in the first loop, so both loops must visit Items in the same order.
            for (Int32 i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                if (!item.IsSelected || !item.IsSelected)
                {
                    continue;
                }

                IC.Core.Geometries.GeometryBase x = _absorb.Geometries[j];
                item.Result = x;
                j++;
            }
        }

        #endregion

        #region Private

        private static Predicate<TreeSet<Int32>> Memoize(Predicate<TreeSet<Int32>> pred)
        {
            return Memoizer.Memoize(pred);
        }

        /// <summary>
        /// Returns true for any set of two or more indices and marks each listed item as
        /// overlapping; single-index sets return false.
        /// </summary>
        private Boolean DetectOverlapPredicate(TreeSet<Int32> set)
        {
            if (set.Count >= 2)
            {
                foreach (Int32 i in set.Items)
                {
                    Items[i].IsOverlapping = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: with selected {0,2}, the set {0,1,2} intersects to {0,2} and passes, while
        /// {0,1} intersects to {0} and fails.
        /// </summary>
        private static Boolean OverlapSelectedPredicate(TreeSet<Int32> set, TreeSet<Int32> selected)
        {
            if (set.Count < 2)
            {
                return false;
            }

            if (set.Intersect(selected).Count < 2)
            {
                return false;
            }

            return true;
        }

        private static Boolean UnselectedExtractPredicate(TreeSet<Int32> set, TreeSet<Int32> selected, Int32 currentIndex)
        {
            if (!set.Contains(currentIndex))
            {
                return false;
            }

            if (set.Intersect(selected).Count != 0)
            {
                return false;
            }

            return true;
        }

        private static Boolean SelectedExtractPredicate(TreeSet<Int32> set, TreeSet<Int32> selected, Int32 currentIndex)
        {
            if (!set.Contains(currentIndex))
            {
                return false;
            }

            if (set.Intersect(selected).Count > 1)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
