/*
 * Declares the export data-access contract: a farm-scoped read returned as an IDataReader, and two
 * writes that record an export history entry and link farms to it, each using the caller's
 * ConnectBase.
 */
using Lanlavik.Data;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.DataAccess
{
    public interface IExportDalService
    {
        IDataReader LoadCuadernoFarmPreventiveMesasureInfos(Guid farmId, ConnectBase connect, BusinessResult businessResult);
        BusinessResult AddExportHitoryData(ExportKind exportKind, Guid harvestYearId, Guid exportHistoryId, ConnectBase connect);
        BusinessResult AddExportHistoryFarmDatas(List<Guid> farmsId, Guid exportHistoryId, ConnectBase connect);
    }
}
