/*
 * Contract loading the sections of a PER synthesis: every Load method except the meadow yield
 * lookup takes the same harvest year and farm Guids and returns its part, either one object or a
 * list, inside a BusinessResult, while meadow yield values are looked up by altitude and norm crop
 * code instead.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
  public interface IPERSynthesisDalService
  {
    BusinessResult<OFAGCropSynthesis> LoadOFAGData(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisAnimalItem>> LoadAnimalData(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisEffluentStock>> LoadEffluentStocks(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisNormCrop>> LoadNormCrops(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisFodder>> LoadFodder(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisMethanation>> LoadMethanation(Guid harvestYearId, Guid farmId);
    BusinessResult<PERSynthesisFarmPER> LoadFarmPER(Guid harvestYearId, Guid farmId);
    BusinessResult<List<PERSynthesisFertilizer>> LoadFertilizer(Guid harvestYearId, Guid farmId);
    BusinessResult<PERSynthesisTechEpand> LoadTechEpand(Guid harvestYearId, Guid farmId);
    /// <summary>
    /// Returns a plain count rather than an object, so callers read the number straight from the
    /// result.
    /// </summary>
    BusinessResult<int> LoadFruitTreeNumber(Guid harvestYearId, Guid farmId);
    /// <summary>
    /// Returns a named tuple that callers can deconstruct as (ymin, ymax): the meadow yield range.
    /// </summary>
    BusinessResult<(int ymin, int ymax)> LoadMeadowYieldValues(int altitude, string normCropCode);
  }
}
