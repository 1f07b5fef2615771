/*
 * Declares the diagnosis entry points for actions, plots, islets and farms, each run for the
 * DiagnosisKind flags passed in, plus PAC plot geometry, FertiPlotsDiagnosis and specification
 * checks. ActionDiagnosis, IsletDiagnosis and FarmDiagnosis hand their BusinessResult back through
 * an out parameter, while the others return it, so a caller must read the form each signature
 * uses.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis.PAC.Map;
using Lanlavik.PV.Common.Diagnosis;
using Action = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>
    /// Contract of the diagnosis manager service: the public methods of <see cref="DiagnosisManagerService"/>.
    /// </summary>
    public interface IDiagnosisManagerService
    {
        void ActionDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, List<Action> actions, UnitSettings unitSettings, out BusinessResult businessResult);

        BusinessResult PlotDiagnosis(DiagnosisContext context, DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, UnitSettings unitSettings);

        void IsletDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, out BusinessResult businessResult);

        void FarmDiagnosis(DiagnosisKind diagnoses, DiagnosisFilter diagnosisFilter, out BusinessResult businessResult);

        /// <summary>
        /// Violations come back as PlotViolation objects, each naming its plot through PlotId,
        /// inside the typed BusinessResult.
        /// </summary>
        BusinessResult<List<PlotViolation>> PACPlotsGeometry(IList<Guid> plotIds, IList<string> diagnosis);

        BusinessResult FertiPlotsDiagnosis(DiagnosisKind diagnosisKind, DiagnosisFilter diagnosisFilter);

        BusinessResult<SpecificationDiagnosisManagerResult> Specification(IList<Guid> plotIds, SpecificationDiagnosisOriginKinds originKind, DiagnosisDomainSettings diagSettings);
    }
}
