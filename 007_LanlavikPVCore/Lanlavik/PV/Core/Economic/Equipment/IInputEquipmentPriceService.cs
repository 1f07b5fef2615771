/*
 * Declares equipment price loading by filter, a bulk update with a flag, and retrieval for a
 * filter from a previous harvest year id. All three return a BusinessResult that carries the
 * outcome.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    /// <summary>Contract of InputEquipmentPriceService: its public methods.</summary>
    public interface IInputEquipmentPriceService
    {
        BusinessResult<EquipmentPriceCollection> LoadEquipmentPrices(EquipmentPriceFilter filter);

        BusinessResult UpdateEquipmentPrices(EquipmentPriceCollection updated, bool isEverInReferenceUnitPrices);

        BusinessResult RetrieveEquipmentPrices(EquipmentPriceFilter filter, Guid previousHarvestYearId);
    }
}
