/*
 * Holds a single const string key, for the count of seed treatment actions on a plot crop.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.Specification;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine
{
    internal static class PlotCropFields
    {
        internal const string SeedTreatmentActionsCount = "PARC_NBRE_INTERV_SEMENCES_TRAITEES";
    }
}
