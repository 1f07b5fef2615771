using System;
using Lanlavik.PV.Common.Economic;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Arguments of the economic data change notification: the concept whose data changed.
    /// </summary>
    public class EconomicNotifierEventArgs : EventArgs
    {
        /// <summary>The concept whose data changed.</summary>
        public EconomicConcept EconomicConcept { get; set; }
    }
}
