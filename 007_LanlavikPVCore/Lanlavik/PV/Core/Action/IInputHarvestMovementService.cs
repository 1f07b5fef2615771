/*
 * Contract for loading harvest movement lookups by filter and for reading invoiced quantities,
 * which come back as Guid and decimal tuples for the given harvest movement ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>Contract of the service InputHarvestMovementService.</summary>
    public interface IInputHarvestMovementService
    {
        BusinessResult<List<LookupHarvestMovement>> LoadLookupHarvestMovements(LookupHarvestMovementFilter filter);

        BusinessResult<List<Tuple<Guid, decimal>>> GetInvoicedQuantities(IList<Guid> harvestMovementIds);
    }
}
