/*
 * A plain list of motivation lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Motivation
{
    public class LookupMotivationCollection : List<LookupMotivation>
    {
    }
}
