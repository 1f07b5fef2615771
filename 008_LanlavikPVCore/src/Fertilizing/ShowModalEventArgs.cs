/*
 * Event data that carries a single message string.
 */
using System;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class ShowModalEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
