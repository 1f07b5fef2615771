using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>The supports an economic computation covers, by id.</summary>
    public class Supports
    {
        private readonly Dictionary<Guid, Support> _supports = new Dictionary<Guid, Support>();

        /// <summary>The supports, in the order they were added.</summary>
        public IEnumerable<Support> Content
        {
            get { return _supports.Values; }
        }

        /// <summary>Adds the support, replacing one of the same id.</summary>
        public void Add(Support support)
        {
            _supports[support.Id] = support;
        }

        /// <summary>The support of the given id, or null when it is not covered.</summary>
        public Support Get(Guid supportId)
        {
            _supports.TryGetValue(supportId, out Support support);
            return support;
        }
    }
}
