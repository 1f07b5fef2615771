using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>An operation kind of a variety in the operation synthesis.</summary>
    public class OperationItemKind
    {
        public int OperationKindId { get; set; }

        public string OperationName { get; set; }

        public int Color { get; set; }

        public List<OperationItemSubKind> OperationItemSubKinds { get; set; }
    }
}
