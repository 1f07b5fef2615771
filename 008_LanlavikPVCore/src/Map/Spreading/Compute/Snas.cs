using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections.RTrees;
using Lanlavik.IC.Core.Geometries;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading.Compute
{
    /// <summary>
    /// A sensitive natural area, with its farm and geometry.
    /// </summary>
    public class Sna
    {
        public System.Guid Id { get; set; }
        public System.Guid FarmId { get; set; }
        public GeometryBase Geometry { get; set; }
        public Sna(System.Guid id, System.Guid farmId, GeometryBase geometry)
        {
            Id = id;
            FarmId = farmId;
            Geometry = geometry;
        }
    }

    /// <summary>
    /// A collection of Snas.
    /// </summary>
    public class Snas
    {
        /// <summary>
        /// Indexed by bounding rectangle, so Find gives candidates whose boxes meet the query, not
        /// exact geometric hits.
        /// </summary>
        private RTree<Sna> _snas;

        #region Constructors

        public Snas()
        {
            _snas = new RTree<Sna>();
        }

        #endregion Constructors

        #region Setter

        /// <summary>
        /// Resets the snas of this collection using the provides parameter. 
        /// </summary>
        /// <param name="snas"></param>
        public void Reset(IEnumerable<Sna> snas)
        {
            // Replaces the whole content at once rather than adding to it.
            _snas.Reset(snas.Select(item => new RTree<Sna>.Item(item.Geometry.Bounding.Rect, item)));
        }

        #endregion Setter

        #region Getter

        /// <summary>
        /// Adds one sna to the colleciton. 
        /// </summary>
        /// <param name="sna"></param>
        public void Add(Sna sna)
        {
            _snas.Add(sna.Geometry.Bounding.Rect, sna);
        }

        /// <summary>
        /// Finds all snas intersecting the providede rectangle. 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public IEnumerable<Sna> Find(Rectangle2d query)
        {
            return _snas
                .Find(query)
                .Select(item => item.Value);
        }

        public void Clear()
        {
            _snas.Clear();
        }

        #endregion Getter
    }
}
