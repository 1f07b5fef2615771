using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Weather recorded for an action (PV.ActionWeather); a new action starts with an empty record of its own id.</summary>
    public class ActionWeather
    {
        public Guid Id { get; set; }
    }
}
