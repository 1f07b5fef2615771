using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// The accounting settings of an import's converter: the financial period read and the accounts chosen.
    /// </summary>
    public class BellatroComptaParameters
    {
        public List<Account> Accounts { get; set; }

        public DateTime? FinancialPeriodBeginDate { get; set; }

        public DateTime? FinancialPeriodEndDate { get; set; }
    }
}
