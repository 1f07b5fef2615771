using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>Filter of a load of the rights of a user.</summary>
    public class RightFilter
    {
    }
}
