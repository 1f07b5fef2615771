/*
 * Gives technical rights a named list type that keeps every List behaviour, so order and duplicate
 * entries are kept.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Technical rights.</summary>
    public class TechnicalRightCollection : List<TechnicalRight>
    {
        public TechnicalRightCollection()
        {
        }

        /// <summary>
        /// The constructor copies the items once, so later changes to the source sequence are not
        /// reflected.
        /// </summary>
        public TechnicalRightCollection(IEnumerable<TechnicalRight> technicalRights)
            : base(technicalRights)
        {
        }
    }
}
