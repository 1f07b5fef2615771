/*
 * Filter notification arguments, plus a flag telling whether the supply kind changed.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    public class OtherSupplyBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
        public bool IsSupplyKindChanged { get; set; }
    }
}
