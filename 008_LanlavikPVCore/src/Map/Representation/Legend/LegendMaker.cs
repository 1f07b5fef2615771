/*
 * Generic legend aggregation for map views. Subclasses map each input to a surface, an aspect id,
 * a geometry type and a label, and the two public methods fold Inputs into one Item per distinct
 * non-empty aspect id. Each Item carries the summed surface and its share of the total. Inputs,
 * and any lookup data a subclass reads, must be set before either method runs. Both methods
 * rebuild the protected _dicLegend from scratch, so it reflects only the latest call.
 */
using Lanlavik.IC.Core.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Representation.Legend
{
    public abstract class LegendMaker<T>
	{
        #region Class Item

		public class Item
		{
			public Guid AspectId { get; set; }

			public string Label { get; set; }

			public decimal Surface { get; set; }

			/// <summary>
			/// Stays 0 when the total surface of all inputs is not positive.
			/// </summary>
			public decimal Percentage { get; set; }
		}

		#endregion

		#region Attributs

		protected Dictionary<Guid, Item> _dicLegend;

		#endregion

		#region Accesseurs

		public IEnumerable<T> Inputs { get; set; }

		/// <summary>
		/// Subclasses return this when an input has no usable aspect. If it is left as Guid.Empty,
		/// those inputs drop out of the legend while their surface still counts in the total.
		/// </summary>
		public Guid DefaultAspectId { get; set; }

		#endregion

		#region Abstract methodes

		protected abstract decimal GetSurface(T inputItem);

		protected abstract Guid GetAspectId(T inputItem);

        protected abstract GeometryType GetGeometryType(T inputItem);

		protected abstract string GetLabel(T inputItem);

		#endregion

		#region Public methodes

		public List<Item> GetItemLegends()
		{
			_dicLegend = new Dictionary<Guid, Item>();
			decimal totalSurface = 0;

			// Inputs is iterated once per call, and a null value throws.
			foreach (var inputItem in this.Inputs)
			{
				decimal surface = this.GetSurface(inputItem);
				Guid aspectId = this.GetAspectId(inputItem);
				Item item = null;

				// The surface is added before the empty-aspect check, so inputs without an aspect
				// still enlarge the denominator. Example: surfaces 30 and 20 on aspect A plus 50
				// on Guid.Empty give a total of 100 and one item A at 50%.
				totalSurface += surface;

				_dicLegend.TryGetValue(aspectId, out item);

				if (item == null)
				{
					// on ne traite pas les valeurs vide
					if (aspectId != Guid.Empty)
					{
						// The label comes from the first input seen for this aspect; later inputs
						// only add surface, and GetLabel is not called for them.
						item = new Item { AspectId = aspectId, Surface = surface, Label = this.GetLabel(inputItem) };
						_dicLegend.Add(aspectId, item);
					}
				}
				else
				{
					item.Surface += surface;
				}
			}

            foreach (var item in _dicLegend.Values)
            {
                // When the total is zero or negative, Percentage keeps its default of 0 instead of
                // dividing by zero.
                if (totalSurface > 0)
                {
                    item.Percentage = ((decimal)100 * item.Surface / totalSurface);
                }
            }

			return _dicLegend.Values.ToList();
		}

        public List<KeyValuePair<Item, GeometryType>> GetItemLegendsWithGeometryType()
        {
            _dicLegend = new Dictionary<Guid, Item>();
             // Records every geometry type seen for each aspect, Guid.Empty included; the HashSet
             // drops repeats.
             Dictionary<Guid, HashSet<GeometryType>> dicAspectIdTypes = new Dictionary<Guid, HashSet<GeometryType>>();
            decimal totalSurface = 0;

            foreach (var inputItem in this.Inputs)
            {
                decimal surface = this.GetSurface(inputItem);
                Guid aspectId = this.GetAspectId(inputItem);
                GeometryType geometryType = this.GetGeometryType(inputItem);
                Item item = null;

                totalSurface += surface;

                if (dicAspectIdTypes.ContainsKey(aspectId))
                {
                    dicAspectIdTypes[aspectId].Add(geometryType);
                }
                else
                {
					dicAspectIdTypes.Add(aspectId, new HashSet<GeometryType>() { geometryType });
				}

                _dicLegend.TryGetValue(aspectId, out item);

                if (item == null)
                {
                    // on ne traite pas les valeurs vide
                    if (aspectId != Guid.Empty)
                    {
                        item = new Item { AspectId = aspectId, Surface = surface, Label = this.GetLabel(inputItem) };
                        _dicLegend.Add(aspectId, item);
                    }
                }
                else
                {
                    item.Surface += surface;
                }
            }

            var results = new List<KeyValuePair<Item, GeometryType>>();

            foreach (var item in _dicLegend)
            {
                if (totalSurface > 0)
                {
                    item.Value.Percentage = ((decimal)100 * item.Value.Surface / totalSurface);
                }

                if (dicAspectIdTypes.ContainsKey(item.Key))
                {
                    // One pair is produced per distinct geometry type. An aspect with both points
                    // and polygons yields two pairs that share the same Item and its combined
                    // surface and percentage.
                    foreach (var typesSet in dicAspectIdTypes[item.Key])
					{
					    results.Add(new KeyValuePair<Item, GeometryType>(item.Value, typesSet));
					}
                }
            }

            return results;
		}

        #endregion
    }
}
