/*
 * Declares the loads that feed specification diagnosis: settings, then plot, plot history,
 * secondary plot id, farm and action data, each returned inside a BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.SpecificationDiagnosis;

namespace Lanlavik.PV.Engine.Diagnosis.Specification
{
    public interface ISpecificationDiagnosisLoader
    {
        /// <summary>
        /// Unlike the other members, this load takes no plot ids, so settings load apart from any
        /// plot selection.
        /// </summary>
        BusinessResult<SpecificationDiagnosisSettings> LoadSpecificationDiagnosisSettings(bool isDomainSpecificationDiagActiv);
        /// <summary>
        /// Plot ids arrive as a HashSet, so a duplicate id is already collapsed before any of these
        /// loads runs.
        /// </summary>
        BusinessResult<List<SpecificationDiagnosisPlot>> LoadSpecificationDiagnosisPlots(HashSet<Guid> plotIds);
        BusinessResult<List<SpecificationDiagnosisPlot>> LoadSpecificationDiagnosisPlotsHistory(HashSet<Guid> plotIds, int step);
        BusinessResult<List<Guid>> LoadSpecificationSecondaryAndPreviousUndersownPlotIds(HashSet<Guid> plotIds);
        BusinessResult<List<SpecificationDiagnosisFarm>> LoadSpecificationDiagnosisFarms(HashSet<Guid> plotIds);
        BusinessResult<List<SpecificationDiagnosisAction>> LoadSpecificationDiagnosisActions(HashSet<Guid> plotIds);
    }
}
