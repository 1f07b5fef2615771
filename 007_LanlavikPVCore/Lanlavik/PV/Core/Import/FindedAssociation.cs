using System;
using Lanlavik.PV.Common.Import;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// An association stored for an import label: its row id, the BusinessId of the item it points at (as stored,
    /// a string) and the state of the match.
    /// </summary>
    public class FindedAssociation
    {
        public Guid AssociationId { get; set; }

        public string BusinessId { get; set; }

        public RecognitionState State { get; set; }
    }
}
