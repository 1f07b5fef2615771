/*
 * Reshapes item geometries against a container geometry. Prepare loads every item source and then
 * the container into a DelaunayCpg, so the container always sits at the last index. It then
 * extracts, as the remainder to share out, the part whose index set is the container's alone.
 * Execute gives unselected items a copy of their source and gives selected items what Extract
 * returns for sets holding exactly that item and the container. If a remainder exists, Execute
 * hands it to the selected results through NeighborAbsorbtion, then unites each selected result
 * with its shared overlaps. Prepare must run before Execute, IsContainerFilled or ExtractOutside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Common.Collections;

namespace Lanlavik.PV.Core.Parcels.Plot.IsletExtension
{
    public class GeometryAdjuster
    {
        /// <summary>
        /// Holds item sources at indices 0 to Items.Count - 1 and the container at the last index.
        /// An item's index in Items equals its index here, which every predicate below relies on.
        /// </summary>
        private DelaunayCpg _cpg;
        private NeighborAbsorbtion _absorb;
        /// <summary>
        /// The remainder for the container alone. It is assigned only in Prepare, so
        /// IsContainerFilled and Execute need Prepare to have run first.
        /// </summary>
        private GeometryBase _torepart;
        public GeometryBase Container { get; set; }
        public List<Item> Items { get; private set; }

        public GeometryAdjuster()
        {
            this.Items = new List<Item>();
            this._cpg = new DelaunayCpg() { Geometries = new List<GeometryBase>() };
            this._absorb = new NeighborAbsorbtion();
        }

        public bool IsContainerFilled
        {
            // True when the remainder has no collectable pieces, in which case Execute skips
            // Repart.
            get { return !this._torepart.AsCollectionables().Any(); }
        }

        public void Prepare()
        {
            this._cpg.Geometries.Clear();
            this._absorb.Geometries.Clear();
            foreach (Item item in this.Items)
            {
                _cpg.Geometries.Add(item.Source);
                item.Result = null;
                item.HasAbsorbed = false;
            }
            // Added after all items so that Count - 1 is the container index passed to each
            // predicate.
            _cpg.Geometries.Add(this.Container);

            _cpg.Prepare();
            TreeSet<int> onlyContainer = _cpg.EmptySet.Add(_cpg.Geometries.Count - 1);
            // RepartPredicate compares by reference, so it matches only when the set handed to it
            // is the same object as onlyContainer, not just equal in content.
            this._torepart = this._cpg.Extract(Memoize((set) => RepartPredicate(set, onlyContainer)));
        }

        private GeometryBase ExtractOverlap(int index)
        {
            return this._cpg.Extract(Memoize((set) => OverlapPredicate(set, index, this._cpg.Geometries.Count - 1)));
        }

        public GeometryBase ExtractOutside(int index)
        {
            return this._cpg.Extract(Memoize((set) => OutsidePredicate(set, index, this._cpg.Geometries.Count - 1)));
        }

        public void Execute()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                item.HasAbsorbed = false;
                if (!item.IsSelected)
                {
                    item.Result = item.Source.Clone();
                }
                else
                {
                    // Takes the part whose index set is exactly this item plus the container. For
                    // example, with three items the container is index 3, so for i = 0 the set {0,
                    // 3} passes and {0, 1, 3} fails.
                    item.Result = this._cpg.Extract(Memoize((set) => SelectedExtractPredicate(set, i, this._cpg.Geometries.Count - 1)));
                }
            }
            if (!this.IsContainerFilled)
            {
                Repart();
            }
            for (int i = 0;i < this.Items.Count; i++)
            {
                Item item = this.Items[i];
                if (item.IsSelected)
                {
                    // Adds back the parts this item shares with the container and at least one
                    // other item, which the extraction above left out.
                    item.Result = item.Result.Union(ExtractOverlap(i));
                }
            }
        }

        private void Repart()
        {
            this._absorb.Geometries.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                if (item.IsSelected)
                {
                    this._absorb.Geometries.Add(item.Result);
                }
            }
            // Selected results come first, in Items order, and the remainder comes last, so absorb
            // index j maps to the j-th selected item. For example, Items [A selected, B not, C
            // selected] gives [A, C, remainder] and Prepare(2).
            this._absorb.Geometries.Add(this._torepart);
            this._absorb.Prepare(this._absorb.Geometries.Count - 1);
            int j = 0;
            for (int i = 0; i < this.Items.Count; i++)
            {
                Item item = this.Items[i];
                if (item.IsSelected)
                {
                    // Recorded before the absorb steps below change the geometry list.
                    item.HasAbsorbed = this._absorb.CanAbsorb(j);
                    j++;
                }
            }
            // The four absorb steps run in this fixed order on the same list.
            this._absorb.AbsorbUniqueNeighbor();
            this._absorb.AbsorbSmallParts();
            this._absorb.AbsorbSplit();
            this._absorb.AbsorbAll();
            j = 0;
            for (int i = 0; i < this.Items.Count; i++)
            {
                Item item = this.Items[i];
                if (item.IsSelected)
                {
                    // Reads results back with the same j mapping used when the list was filled.
                    item.Result = this._absorb.Geometries[j];
                    j++;
                }
            }
        }

        private static bool RepartPredicate(TreeSet<int> set, TreeSet<int> containerOnly)
        {
            return object.ReferenceEquals(set, containerOnly);
        }

        private static bool SelectedExtractPredicate(TreeSet<int> set, int index, int containerIndex)
        {
            if (!set.Contains(containerIndex))
            {
                return false;
            }

            if (!set.Contains(index))
            {
                return false;
            }

            // With both indices present, Count > 2 means another item also covers the area, and
            // OverlapPredicate picks up that set instead.
            if (set.Count > 2)
            {
                return false;
            }

            return true;
        }

        private static bool OverlapPredicate(TreeSet<int> set, int index, int containerIndex)
        {
            if (!set.Contains(containerIndex))
            {
                return false;
            }

            if (!set.Contains(index))
            {
                return false;
            }

            return set.Count > 2;
        }

        private static bool OutsidePredicate(TreeSet<int> set, int index, int containerIndex)
        {
            // Matches sets that contain the item but lie outside the container, with no size
            // limit.
            return set.Contains(index) && !set.Contains(containerIndex);
        }

        private static Predicate<TreeSet<int>> Memoize(Predicate<TreeSet<int>> pred)
        {
            return Memoizer.Memoize(pred);
        }

        public class Item
        {
            public GeometryBase Source { get; set; }
            public bool IsSelected { get; set; }
            public GeometryBase Result { get; set; }
            public bool HasAbsorbed { get; set; }

            public Item()
            {
            }

            public Item(GeometryBase source, bool isSelected)
            {
                this.Source = source;
                this.IsSelected = isSelected;
            }
        }
    }
}
