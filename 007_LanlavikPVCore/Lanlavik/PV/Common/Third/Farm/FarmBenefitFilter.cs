/*
 * Business filter that adds nothing to FilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    public class FarmBenefitFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
