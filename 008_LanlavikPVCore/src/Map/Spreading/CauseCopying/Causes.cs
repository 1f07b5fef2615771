/*
 * Keeps causes in an R-tree keyed by each cause geometry's bounding rectangle, so Find returns the
 * causes the tree matches for a query rectangle without scanning them all.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Collections.RTrees;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class Causes
    {
        private readonly RTree<Cause> _causes;

        public Causes()
        {
            _causes = new RTree<Cause>();
        }

        public void Clear()
        {
            _causes.Clear();
        }

        public void Add(Cause cause)
        {
            _causes.Add(cause.Geo.Bounding.Rect, cause);
        }

        public IEnumerable<Cause> Find(Rectangle2d query)
        {
            return _causes.Find(query).Select(item => item.Value);
        }
    }
}
