/*
 * Business filter for farm OAD data that adds nothing to FilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm.OAD
{
    public class FarmOADFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
