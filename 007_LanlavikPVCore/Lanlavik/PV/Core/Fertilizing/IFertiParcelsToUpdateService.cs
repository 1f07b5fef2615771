/*
 * Declares two operations on FertiParcelsToUpdate entries. Load takes no filter and returns a
 * plain list, while Delete is scoped by one farm Guid and a list of harvest year Guids.
 */
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Contract of FertiParcelsToUpdateService: its public methods.</summary>
    public interface IFertiParcelsToUpdateService
    {
        BusinessResult Delete(Guid farmId, List<Guid> harvestYearIds);

        BusinessResult<List<FertiParcelsToUpdate>> Load();
    }
}
