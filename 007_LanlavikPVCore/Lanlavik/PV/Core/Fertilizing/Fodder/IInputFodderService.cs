/*
 * Declares the fodder operations: add, update, load and delete. Add and update take a FodderFilter
 * together with the fodder. Load returns a FodderCollection inside its BusinessResult, and every
 * member reports status through a returned BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.Fodder;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.Fodder
{
    /// <summary>Contract of InputFodderService: its public methods.</summary>
    public interface IInputFodderService
    {
        BusinessResult AddFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder);

        BusinessResult DeleteFodders(List<System.Guid> fodderIds);

        BusinessResult<FodderCollection> LoadFodders(FodderFilter filter);

        BusinessResult UpdateFodder(FodderFilter filter, Common.Fertilizing.Fodder.Fodder fodder);
    }
}
