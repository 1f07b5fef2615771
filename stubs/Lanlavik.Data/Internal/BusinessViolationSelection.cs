// Stand-in for the maker's framework: a selection of the violations held by an entity reference (EntityRef.AllViolations
// of one error kind), whose Clear takes them off where they are held.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.Data.Internal
{
    public class BusinessViolationSelection : BusinessViolationCollection
    {
        private readonly Action<BusinessViolation> _remove;

        public BusinessViolationSelection(IEnumerable<BusinessViolation> violations, Action<BusinessViolation> remove)
            : base(violations)
        {
            _remove = remove;
        }

        /// <summary>Takes the violations selected off where they are held, and empties the selection.</summary>
        public new void Clear()
        {
            foreach (BusinessViolation violation in this.ToList())
                _remove(violation);
            base.Clear();
        }
    }
}
