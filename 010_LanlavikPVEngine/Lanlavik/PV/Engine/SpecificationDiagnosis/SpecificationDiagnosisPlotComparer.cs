using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>
    /// Two plots sent to the specification diagnosis are the same when they have the same id and were loaded for the
    /// same plot (CurrentPlotId: a plot in the history of several plots is sent once for each).
    /// </summary>
    public class SpecificationDiagnosisPlotComparer : IEqualityComparer<SpecificationDiagnosisPlot>
    {
        public bool Equals(SpecificationDiagnosisPlot x, SpecificationDiagnosisPlot y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Id == y.Id && x.CurrentPlotId == y.CurrentPlotId;
        }

        public int GetHashCode(SpecificationDiagnosisPlot obj)
        {
            return obj is null ? 0 : HashCode.Combine(obj.Id, obj.CurrentPlotId);
        }
    }
}
