using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>Filter of the Wanaka offers: the national offers (DataKinds.Lanlavik), the domain's offers with the species of their national offer (Live), or the domain's own ones (User).</summary>
    public class WanakaOfferFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
