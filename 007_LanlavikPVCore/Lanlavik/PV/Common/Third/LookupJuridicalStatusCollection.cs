/*
 * A List of LookupJuridicalStatus entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    public class LookupJuridicalStatusCollection : List<LookupJuridicalStatus>
    {
    }
}
