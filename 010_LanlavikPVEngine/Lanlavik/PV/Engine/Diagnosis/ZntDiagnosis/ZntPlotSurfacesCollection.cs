/*
 * A named list of ZntPlotSurfaces that adds no members.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis
{
    public class ZntPlotSurfacesCollection : List<ZntPlotSurfaces>
    {
    }
}
