/*
 * A named list of XmlCondition items with no added members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    public class XmlConditionCollection : List<XmlCondition>
    {
    }
}
