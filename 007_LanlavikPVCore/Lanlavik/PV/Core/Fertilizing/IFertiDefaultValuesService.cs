/*
 * Declares load, add, update and delete for ferti default values, plus a reference weather data
 * lookup keyed by a department code string. Add and update work on whole
 * FertiDefaultValuesCollection batches, delete takes only Guids, and every member returns a
 * BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Contract of FertiDefaultValuesService: its public methods.</summary>
    public interface IFertiDefaultValuesService
    {
        BusinessResult<FertiDefaultValuesCollection> Load(FertiDefaultValuesFilter filter);

        BusinessResult Add(FertiDefaultValuesCollection fertiDefaultValues);

        BusinessResult Update(FertiDefaultValuesCollection fertiDefaultValues);

        BusinessResult Delete(List<Guid> fertiDefaultValuesIds);

        BusinessResult<FertiPlotPluvio> GetReferenceWeatherDatas(string departmentCode);
    }
}
