using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Fertilising elements, as flags (PV.FertiPlotResult.FertiElementId, PV.FertiMethod.FertiElementId): the element of
    /// stored id k is the flag 1 &lt;&lt; (k - 1) (FertilizingHelper.GetFertiElements).
    /// </summary>
    [Flags]
    public enum FertiElements
    {
        None = 0,
        Undefined = None,
        [EnumValueDescription("N", "1")]
        N = 1,
        [EnumValueDescription("P", "2")]
        P = 2,
        /// <summary>Phosphorus, as the ferti export names it.</summary>
        P205 = P,
        [EnumValueDescription("K", "3")]
        K = 4,
        [EnumValueDescription("MG", "4")]
        Mg = 8,
        [EnumValueDescription("S", "5")]
        S = 16,
        [EnumValueDescription("CaO", "6")]
        Ca = 32,

        /// <summary>Magnesium, as some callers name it.</summary>
        MG = Mg,

        /// <summary>Calcium (lime), as some callers name it.</summary>
        CaO = Ca,

        /// <summary>Organic nitrogen: the nitrogen result row.</summary>
        NOrganicO = 1,
        Phosphorus = P,
        Potassium = K,
        Nitrogen = N,
        K20 = K,

        // The names the fertilizing engine gives the elements.
        Phosphore = P,
        Phosphate = P,
        Potash = K,
        Sulfur = S,
        Magnesium = Mg,
        N1 = N,
        CaO1 = Ca,
        /// <summary>Sodium.</summary>
        Na = 512,
        /// <summary>The nitrogen, potassium and phosphorus of the ceilings: global nitrogen, organic potassium and organic phosphorus.</summary>
        NG = 1024,
        KOrganic = 2048,
        POrganic = 4096,
        /// <summary>Every element of a dose.</summary>
        All = N | P | K | Mg | S | Ca | Na,
        // The names the fertilizing services give the elements (FertiService computes TotalNitrogenEncounter, Phosphorus, Potassium, Phytosanitary and AnalyticalAmendment for every plot: N, P, K, Mg and Ca; the Ik* names are the mineral intakes of the previous inputs).
        P2O5 = P,
        K2O = K,
        MgO = Mg,
        Phosphor = P,
        Calcium = Ca,
        CalciumMgO = Ca,
        Sulphur = S,
        SO = S,
        TotalNitrogenEncounter = N,
        Phytosanitary = Mg,
        AnalyticalAmendment = Ca,
        EColiAndMethyl = N,
        Ikn = N,
        Ikp = P,
        Ikk = K,
        Ikmg = Mg,
        Iks = S,
        Ikca = Ca,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        SO3 = 8192,
        OrgN = 64
    }
}
