/*
 * Declares a single lookup that turns a user id into a third id and returns it inside a
 * BusinessResult<Guid>, so a caller reads Value from that result. The ConnectBase argument has no
 * default value, unlike the optional connect parameters of WanakaOrderDalService, so every call
 * must supply one. No out parameter or filter is involved; the user id is the only key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Contrat du service ThirdDalService
    /// </summary>
    public interface IThirdDalService
    {
        BusinessResult<Guid> GetThirdId(Guid userId, ConnectBase connect);
    }
}
