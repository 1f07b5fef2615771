using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Core.Third;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>
    /// The events of the signed-in user's third the client notes (a screen shown...), each with its date, kept until they
    /// are saved together through the third event service.
    /// </summary>
    public static class ThirdEventManager
    {
        private static readonly object _lock = new object();
        private static readonly List<ThirdEvent> _thirdEvents = new List<ThirdEvent>();

        /// <summary>Notes an event of that kind of the signed-in user's third, dated now.</summary>
        public static void AddThirdEvent(ThirdEventKind kind)
        {
            lock (_lock)
            {
                _thirdEvents.Add(new ThirdEvent { ThirdId = PVContextManager.GetCurrentThirdUserId(), Date = DateTime.Now, Kind = kind });
            }
        }

        /// <summary>Saves the events noted and forgets them; those the service refuses are kept for the next save.</summary>
        public static BusinessResult SaveThirdEvents()
        {
            List<ThirdEvent> thirdEvents;
            lock (_lock)
            {
                if (_thirdEvents.Count == 0)
                    return new BusinessResult();
                thirdEvents = new List<ThirdEvent>(_thirdEvents);
                _thirdEvents.Clear();
            }
            BusinessResult result = ServiceProviderHelper<IThirdEventService>.Instance.AddThirdEvents(thirdEvents) ?? new BusinessResult();
            if (result.HasViolations())
            {
                lock (_lock)
                {
                    _thirdEvents.InsertRange(0, thirdEvents);
                }
            }
            return result;
        }
    }
}
