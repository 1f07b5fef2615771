/*
 * Declares one operation that runs a fertilizing upgrade on the database named by a data source
 * and a database name, both plain strings. It returns void and takes no BusinessResult, so the
 * signature gives the caller no result to check. IUpgradeDatabaseService.NeedFertiUpgrade takes
 * the same two strings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Contrat du service FertiUpgradeOneWayService
    /// </summary>
    public interface IFertiUpgradeOneWayService
    {
        void FertiUpgrade(string dataSource, string databaseName);
    }
}
