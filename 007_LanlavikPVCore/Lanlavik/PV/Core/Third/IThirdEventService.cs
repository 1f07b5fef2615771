/*
 * Declares one operation that adds a list of ThirdEvent records in one call and reports through a
 * returned BusinessResult.
 */
namespace Lanlavik.PV.Core.Third
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.ServiceModel;
    using System.Collections.Generic;

    /// <summary>Contract of the service ThirdEventService.</summary>
    public interface IThirdEventService
    {
        BusinessResult AddThirdEvents(List<ThirdEvent> thirdEvents);
    }
}
