/*
 * Carries one support's id and the surface it adds to TotalSurface.
 */
using System;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class OtherCreditCostSupport
    {
        public Guid SupportId { get; internal set; }
        public decimal Surface { get; internal set; }
    }
}
