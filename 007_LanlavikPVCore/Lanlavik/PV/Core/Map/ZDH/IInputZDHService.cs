/*
 * Declares the ZDH contract: Load and Delete select through a plain FilterBase rather than a
 * dedicated filter type, Delete also takes a ConnectBase, and CopyZDH copies a set of ids under
 * CopyToSettings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Contrat du service InputZDHService
    /// </summary>
    public interface IInputZDHService
    {
        BusinessResult<ZDHCollection> Load(FilterBase filter);

        /// <summary>
        /// Callers must supply a ConnectBase in addition to the filter.
        /// </summary>
        BusinessResult Delete(FilterBase filter, ConnectBase connect);

        BusinessResult<CopyToResult> CopyZDH(HashSet<Guid> ids, CopyToSettings copyToSettings);
    }
}
