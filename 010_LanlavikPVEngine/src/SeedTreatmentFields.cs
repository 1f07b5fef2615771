/*
 * Holds const string keys for seed treatment fields, all sharing one prefix: phyto product
 * identity and target, seed quantity, density and batch numbers, active substances, and phyto
 * quantity and order.
 */
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine
{
    internal static class SeedTreatmentFields
    {
        /// <summary>
        /// The first four keys describe the phyto product; the rest cover the seed and per-phyto
        /// quantities.
        /// </summary>
        internal const string PhytoId = "PTRAITSEMENCE_ID_PHYTO";
        internal const string PhytoName = "PTRAITSEMENCE_NOM_PHYTO";
        internal const string PhytoCode = "PTRAITSEMENCE_CODE_AMM";
        internal const string PhytoTarget = "PTRAITSEMENCE_CIBLE";

        internal const string SeedQuantity = "PTRAITSEMENCE_QTE";
        internal const string SeedPmg = "PTRAITSEMENCE_PMG";
        internal const string SeedDensity = "PTRAITSEMENCE_DENSITE";
        internal const string SeedBatchNumbers = "PTRAITSEMENCE_NUMEROS_LOT_SEMENCE";
        internal const string ActiveSubstances = "PTRAITSEMENCE_LISTE_SUBSTANCES_ACTIVES";
        internal const string PhytoQuantity = "PTRAITSEMENCE_QTE_PHYTO";
        internal const string PhytoOrder = "PTRAITSEMENCE_ORDRE_PHYTO";
        internal const string SeedName = "PTRAITSEMENCE_NOM_SEMENCE";
    }
}
