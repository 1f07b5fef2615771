/*
 * Fetches islets wrapped in business results, either one by Guid or many matching a
 * LookupIsletQuery.
 */
using Lanlavik.PV.Common.Parcels.Islet;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public interface ILookupIsletDataProvider
    {
        Data.BusinessResult<LookupIslet> GetEntity( Guid isletId );
        Data.BusinessResult<IEnumerable<LookupIslet>> GetEntities( LookupIsletQuery query );
    }
}
