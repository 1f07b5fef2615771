/*
 * Event data that carries an advice together with an optional average pasture yield, the yield
 * calculator settings and the range of ferti plots to update.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Settings;
using System;


namespace Lanlavik.PV.Core.Fertilizing
{
    public class FertiAdviceEventArgs : EventArgs
    {
        public PV.Common.Advice.Advice Advice { get; set; }

        public decimal? PastureAverageYield { get; set; }

        public GrasslandYieldCalculatorSettings Settings { get; set; }

        public PastureCalculatorRange FertiPlotsToUpdateRange { get; set; }
    }
}
