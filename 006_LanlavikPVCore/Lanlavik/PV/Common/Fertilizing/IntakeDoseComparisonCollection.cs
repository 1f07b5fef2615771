/*
 * A plain List of IntakeDoseComparison with no extra members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class IntakeDoseComparisonCollection : List<IntakeDoseComparison>
    {
    }
}
