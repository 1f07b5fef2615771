/*
 * Declares the order operations add, update, delete by ids and filtered load, each reporting
 * through a returned BusinessResult. WanakaOrderDalService has AddOrder, UpdateOrder and
 * DeleteOrders with the same arguments plus an optional ConnectBase.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Contrat du service InputWanakaOrderService
    /// </summary>
    public interface IInputWanakaOrderService
    {
        BusinessResult AddOrder(WanakaOrder order);

        BusinessResult DeleteOrders(List<Guid> orderIds);

        BusinessResult UpdateOrder(WanakaOrder order);

        BusinessResult<List<WanakaOrder>> LoadOrders(WanakaOrderFilter filter);
    }
}
