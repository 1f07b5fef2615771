/*
 * Holds const string keys for four calculated plot action fields: contractor national ids, a
 * seed-treatment flag, and first and last action dates.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine
{
    internal static class PlotActionCalculatedFields
    {
        internal const string WorkContractorNationalIds = "PINTERV_LISTE_SIRET_PRESTA_TRAVAUX";
        internal const string IsSeedTreatment = "PINTERV_EST_INTERV_TRAITEMENT_SEMENCE";

        internal const string FirstActionDate = "PINTERV_DATE_PREMIERE_INTERV";
        internal const string LastActionDate = "PINTERV_DATE_DERNIERE_INTERV";
    }
}
