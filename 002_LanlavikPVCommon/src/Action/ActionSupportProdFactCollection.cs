/*
 * Generic list restricted to ActionSupportProdFact or its subclasses, with only the default
 * constructor.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionSupportProdFactCollection<T> : List<T> where T : ActionSupportProdFact
    {
    }
}
