/*
 * Parameter object carrying a Guid list, which stays null unless assigned.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Company
{
    public class DocumentIdsParameters
    {
        public List<Guid> Ids { get; set; }
    }
}
