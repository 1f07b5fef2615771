/*
 * Declares average livestock entry: add, update under a filter, delete by ids, filtered load, and
 * generation for default filter settings and a current harvest year. Add, update and delete report
 * through an out BusinessResult, while load and generate return one.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>Contract of InputAverageLivestockService: its public methods.</summary>
    public interface IInputAverageLivestockService
    {
        void AddAverageLivestock(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock averageLivestock, out BusinessResult businessResult);

        BusinessResult<LoadAverageLivestockResult> LoadAverageLivestocks(AverageLivestockFilter filter);

        void UpdateAverageLivestock(AverageLivestockFilter averageLivestockFilter, Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock averageLivestock, out BusinessResult businessResult);

        void DeleteAverageLivestocks(List<Guid> averageLivestockIds, out BusinessResult businessResult);

        /// <summary>
        /// Returns an int in the result rather than the generated items.
        /// </summary>
        BusinessResult<int> GenerateAverageLivestocks(DefaultFilterSettings defaultFilterSettings, Guid currentHarvestYearId);
    }
}
