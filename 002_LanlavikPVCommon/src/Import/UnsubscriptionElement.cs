using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An element withdrawn from a subscription whose item is to be deleted (PV.IEUnsubscriptionElement.IdElement).</summary>
    public class UnsubscriptionElement
    {
        public Guid IdElement { get; set; }
    }
}
