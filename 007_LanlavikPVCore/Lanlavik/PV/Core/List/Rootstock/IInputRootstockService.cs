/*
 * Declares batch add, load, delete by id and batch update for rootstocks, each returning a
 * BusinessResult. Only LoadRootstocks takes a ConnectBase, so the caller passes in the connection
 * the read runs on.
 */
namespace Lanlavik.PV.Core.List.Rootstock
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.Rootstock;
    using Lanlavik.ServiceModel;
    using System.Collections.Generic;
    using System.Transactions;

    /// <summary>Contract of the service InputRootstockService.</summary>
    public interface IInputRootstockService
    {
        BusinessResult AddRootstocks(RootstockCollection rootstocks);

        BusinessResult<RootstockCollection> LoadRootstocks(RootstockFilter rootstockFilter, ConnectBase connect);

        BusinessResult DeleteRootstocks(List<System.Guid> rootstockIds);

        BusinessResult UpdateRootstocks(RootstockCollection rootstocks);
    }
}
