using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A list of elements taken out of the subscriptions they were imported by.</summary>
    public class IEUnsubscriptionElementCollection : List<IEUnsubscriptionElement>
    {
    }
}
