/*
 * Holds one action's row on one support and prorates the action's duration by its share of the
 * worked surface.
 */
using System;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupport
    {
        public int ActionDuration { get; set; }

        /// <summary>
        /// ActionDuration 10, WorkedSurface 2 and TotalWorkedSurface 8 give 2.5; a zero total,
        /// which it stays until ActionSupportLoader fills it, gives 0.
        /// </summary>
        public decimal Duration
        {
            get
            {
                if (TotalWorkedSurface != 0)
                {
                    return (ActionDuration * WorkedSurface) / TotalWorkedSurface;
                }
                return 0;
            }
        }
        public Guid ActionId { get; set; }
        public Guid OperationId { get; set; }
        public decimal WorkedSurface { get; set; }

        public decimal TotalWorkedSurface { get; set; }

        public Support Support { get; set; }
    }
}
