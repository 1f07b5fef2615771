/*
 * Classifies fertilization method codes and main formula codes into families, such as
 * inclusive-dose, international, GBRET, meadow and available-N, and answers questions about one
 * plot or a set of plots. Most members are stateless lookups against fixed code lists built from
 * the FertiMethodCode and FertiMainFormulaCode constants. Method-code checks go through
 * IsMethodCode, which trims and ignores case; the list lookups and SetUniqueFieldsPrintingParams
 * compare codes exactly. HasFertiMethod reads a LookupPlot's ferti results, and
 * SetUniqueFieldsPrintingParams writes flags into printing parameters. The shared
 * InternationalFormulas set is the only state, and no method modifies it.
 */
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    public static class FertiMethodRule
    {
        /// <summary>
        /// Shared set of the six international main formula codes, one per element (N, P, K, Mg,
        /// Ca, S); IsInternationalMainFormula reads it with exact, case-sensitive lookups.
        /// </summary>
        internal static readonly HashSet<string> InternationalFormulas = new HashSet<string>
        {
            FertiMainFormulaCode.F_X_Autre_F_Inter_N,
            FertiMainFormulaCode.F_X_Autre_F_Inter_P,
            FertiMainFormulaCode.F_X_Autre_F_Inter_K,
            FertiMainFormulaCode.F_X_Autre_F_Inter_Mg,
            FertiMainFormulaCode.F_X_Autre_F_Inter_Ca,
            FertiMainFormulaCode.F_X_Autre_F_Inter_S
        };

        /// <summary>
        /// Indique si le type de méthode d'un élément liste est different du type de méthode de l'élément du fertiPlotDisplay  (ou de son élément opposé - N/P ou K/Mg/CaO/S) 
        /// </summary>
        /// <param name="fertiElement">
        /// L'élément éliment FertiPlotDisplay dont il faut détecter le chagement
        /// </param>
        /// <param name="fertiMethod">
        /// L'élément dan sla combobox FertiMethodes
        /// </param>
        /// <param name="fertiPlotDescription">
        /// le fertiPlotDisplay affiché
        /// </param>
        /// <returns>
        /// true si changement
        /// </returns>
        public static bool IsMethodChanged(FertiElements fertiElement, FertiMethod fertiMethod, FertiPlotDescription fertiPlotDescription)
        {
            // Defaults to false, so FertiElements.None or any element without a case below is
            // never reported as changed.
            var isChanged = false;
            // Each element compares the combobox method code with the MethodCode of that element's
            // own result only; the matching result on the plot description must be non-null, or
            // the property access throws.
            switch (fertiElement)
            {
                case FertiElements.N:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotNResult.MethodCode;
                    break;

                case FertiElements.P:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotPResult.MethodCode;
                    break;

                case FertiElements.K:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotKResult.MethodCode;
                    break;

                case FertiElements.S:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotSResult.MethodCode;
                    break;

                case FertiElements.Mg:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotMGResult.MethodCode;
                    break;

                case FertiElements.CaO:
                    isChanged = fertiMethod.MethodCode != fertiPlotDescription.FertiPlotCaOResult.MethodCode;
                    break;
            }

            return isChanged;
        }

        /// <summary>
        /// Verifie le type de méthode utilisée dans le fertiPlot 
        /// </summary>
        /// <param name="fertiPlots">
        /// Les fertiPlots associés à la parcelle sélectionnerdans la projection en cours
        /// </param>
        /// <returns>true si toutes les méthodes sont les mêmes</returns>
        public static bool CheckIfSameMethod(FertiPlotCollection fertiPlots)
        {
            // A null collection counts as uniform, so callers treat "no plots" like "one method".
            if (fertiPlots == null)
            {
                return true;
            }

            // Only the N result's method code is counted. For example, plots with N codes PCN, PCN
            // and NF give 2 distinct values and the method returns false, while an empty
            // collection gives 0 and returns true.
            var numberOfDistinctN = fertiPlots.Select(item => item.FertiPlotDescription.FertiPlotNResult.MethodCode).Distinct().Count();

            return numberOfDistinctN <= 1;
        }

        /// <summary>
        /// Indique si la dose pour un élément d'un fertiPlot est entrée en brut. 
        /// </summary>
        /// <param name="methodCode"></param>
        /// <returns></returns>
        public static bool IsInclusiveDoseMethod(string methodCode)
        {
            // The list is rebuilt on every call and searched with exact, case-sensitive string
            // equality, so a code with extra spaces or different case is not recognised here,
            // unlike in IsMethodCode.
            var formulas = new List<string> {
                FertiMethodCode.Autre_F,
                FertiMethodCode.Autre_F_CaO,
                FertiMethodCode.Autre_F_K,
                FertiMethodCode.Autre_F_MG,
                FertiMethodCode.Autre_F_P,
                FertiMethodCode.Autre_F_S,
                FertiMethodCode.Autre_F_Inter_Ca,
                FertiMethodCode.Autre_F_Inter_K,
                FertiMethodCode.Autre_F_Inter_Mg,
                FertiMethodCode.Autre_F_Inter_N,
                FertiMethodCode.Autre_F_Inter_P,
                FertiMethodCode.Autre_F_Inter_S
            };
            return formulas.Contains(methodCode);
        }

        /// <summary>
        /// Main-formula counterpart of IsInclusiveDoseMethod: true when the formula code is one of
        /// the "Autre_F" codes, either the generic one, the per-element ones or the international
        /// ones.
        /// </summary>
        public static bool IsInclusiveDoseMainFormula(string mainFormulaCode)
        {
            var formulas = new List<string>
            {
                FertiMainFormulaCode.F_X_Autre_F,
                FertiMainFormulaCode.F_X_Autre_F_N,
                FertiMainFormulaCode.F_X_Autre_F_P,
                FertiMainFormulaCode.F_X_Autre_F_K,
                FertiMainFormulaCode.F_X_Autre_F_MG,
                FertiMainFormulaCode.F_X_Autre_F_Ca,
                FertiMainFormulaCode.F_X_Autre_F_S,
                FertiMainFormulaCode.F_X_Autre_F_Inter_N,
                FertiMainFormulaCode.F_X_Autre_F_Inter_P,
                FertiMainFormulaCode.F_X_Autre_F_Inter_K,
                FertiMainFormulaCode.F_X_Autre_F_Inter_Mg,
                FertiMainFormulaCode.F_X_Autre_F_Inter_Ca,
                FertiMainFormulaCode.F_X_Autre_F_Inter_S
            };
            return formulas.Contains(mainFormulaCode);
        }

        /// <summary>
        /// Exact lookup in InternationalFormulas; a null code gives false because the set holds no
        /// null.
        /// </summary>
        public static bool IsInternationalMainFormula(string mainFormulaCode)
        {
            return InternationalFormulas.Contains(mainFormulaCode);
        }

        public static bool IsInternationalFertiPlot(FertiPlotDescription fertiPlotDescription)
        {
            // True as soon as any of the six element results uses an international formula;
            // evaluation stops at the first match, and every result object reached must be
            // non-null.
            return IsInternationalMainFormula(fertiPlotDescription.FertiPlotNResult.MainFormulaCode)
            || IsInternationalMainFormula(fertiPlotDescription.FertiPlotPResult.MainFormulaCode)
            || IsInternationalMainFormula(fertiPlotDescription.FertiPlotKResult.MainFormulaCode)
            || IsInternationalMainFormula(fertiPlotDescription.FertiPlotCaOResult.MainFormulaCode)
            || IsInternationalMainFormula(fertiPlotDescription.FertiPlotMGResult.MainFormulaCode)
            || IsInternationalMainFormula(fertiPlotDescription.FertiPlotSResult.MainFormulaCode);
        }

        /// <summary>
        /// Recognises the five GBRET main formula codes by exact comparison; any other value, null
        /// included, gives false.
        /// </summary>
        public static bool IsGRENMainFormula(string mainFormulaCode)
        {
            return mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE;
        }

        /// <summary>
        /// Main formulas listed here are the ones for which an available-N value applies; the list
        /// is rebuilt per call and matched exactly.
        /// </summary>
        public static bool IsAvailableNMainFormula(string mainFormulaCode)
        {
            var availableNFormulas = new List<string>
            {
                FertiMainFormulaCode.F_X_NF,
                FertiMainFormulaCode.F_X_CAUCAPSW,
                FertiMainFormulaCode.F_X_CAUMSW,
                FertiMainFormulaCode.F_X_Forfaitaire,
                FertiMainFormulaCode.F_X_CAUPrairie,
                FertiMainFormulaCode.F_X_Autre_F,
                FertiMainFormulaCode.F_X_Autre_F_Inter_N,
                FertiMainFormulaCode.F_X_GBRET_GC,
                FertiMainFormulaCode.F_X_GBRET_PRAIRIE,
                FertiMainFormulaCode.F_X_GBRET_LEGINDUST,
                FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE,
                FertiMainFormulaCode.F_X_GBRET_DEROBEE,
                FertiMainFormulaCode.F_X_LOR,
                FertiMainFormulaCode.F_X_MRA,
                FertiMainFormulaCode.F_X_PCN
            };
            return availableNFormulas.Contains(mainFormulaCode);
        }

        public static bool IsMethodCode(string fertiPlotMethodCode, string methodCode)
        {
            // Returns false for a null plot code, then compares both sides trimmed and
            // upper-cased, so " pcn " matches "PCN". The reference code must not be null, or Trim
            // throws.
            return fertiPlotMethodCode != null && string.Equals(fertiPlotMethodCode.Trim().ToUpperInvariant(), methodCode.Trim().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each of the Is…Method helpers below wraps IsMethodCode with one fixed method code, so
        /// they share its trimming, case-insensitivity and null handling.
        /// </summary>
        public static bool IsPCNMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.PCN);
        }

        public static bool IsMSWMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.MSW);
        }

        public static bool IsCAPSWMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAPSW);
        }

        public static bool IsGBRETGCMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.GBRET_GC);
        }

        public static bool IsGBRETPrairieMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.GBRET_PRAIRIE);
        }

        public static bool IsGBRETDerobeeMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.GBRET_DEROBEE);
        }

        public static bool IsGBRETLegIndustMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.GBRET_LEGINDUST);
        }

        public static bool IsGBRETForfaitaireMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.GBRET_FORFAITAIRE);
        }

        public static bool IsBretMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.BRET);
        }

        public static bool IsHNormandieMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.HNORMANDIE);
        }

        public static bool IsNFMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.NF);
        }

        public static bool IsForfaitaireMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.Forfaitaire);
        }

        public static bool IsCAUPrairieBretMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieBret);
        }

        public static bool IsLORMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.LOR);
        }

        public static bool IsMRAMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.MRA);
        }

        public static bool IsCAUPrairieLorMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieLor);
        }

        public static bool IsCAUPrairieMCMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieMC);
        }

        public static bool IsCAUPrairieCERMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieCER);
        }

        public static bool IsCAUPrairieGEMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieGE);
        }

        public static bool IsCAUPrairieMethod(string fertiPlotMethodCode)
        {
            // Groups the six CAU meadow variants; CAUPrairieNSNPC is matched only here and has no
            // single-code helper of its own.
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieBret) ||
                   FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieCER) ||
                   FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieGE) ||
                   FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieLor) ||
                   FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieMC) ||
                   FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CAUPrairieNSNPC);
        }

        public static bool IsArvalisCaOMethod(string fertiPlotMethodCode)
        {
            return FertiMethodRule.IsMethodCode(fertiPlotMethodCode, FertiMethodCode.CaO);
        }

        public static bool NMainFormulaIsMeadow(string mainFormulaCode) 
        { 
            // True only for the two meadow N formulas, CAUPrairie and GBRET_PRAIRIE, compared
            // exactly.
            return mainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie || mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE;
        }

        public static bool HasFertiMethod(LookupPlot lookupPlot, FertiElements fertiElement)
        {
            var result = false;
            // A null plot or a plot without ferti description has no method for any element.
            if (lookupPlot?.FertiDescription == null)
            {
                return result;
            }

            // FertiElements.None means "any element": the loop stops at the first element that has
            // a main formula code.
            if (fertiElement == FertiElements.None)
            {
                // Enumerates every declared FertiElements value, so adding an element to the enum
                // automatically includes it in this search.
                foreach (FertiElements element in Enum.GetValues(typeof(FertiElements)))
                {
                    if (element == FertiElements.None)
                    {
                        continue;
                    }

                    // Each pass overwrites result, so after the loop it holds true only if the
                    // loop broke on a match.
                    result = FertiMethodRule.HasMainFormulaCode(lookupPlot, element);
                    if (result)
                    {
                        break;
                    }
                }
            }
            else
            {
                // For a specific element, only that element's results are checked.
                result = FertiMethodRule.HasMainFormulaCode(lookupPlot, fertiElement);
            }

            return result;
        }

        /// <summary>
        /// FertiPlotResults is consulted first, then PlotResults. A non-empty MainFormulaCode in
        /// either dictionary is enough, and null dictionaries or null entries are skipped.
        /// </summary>
        private static bool HasMainFormulaCode(LookupPlot lookupPlot, FertiElements element)
        {
            if (lookupPlot.FertiDescription.FertiPlotResults != null &&
                lookupPlot.FertiDescription.FertiPlotResults.ContainsKey(element))
            {
                if (!string.IsNullOrEmpty(lookupPlot.FertiDescription.FertiPlotResults[element]?.MainFormulaCode))
                {
                    return true;
                }
            }

            // Reached when FertiPlotResults is missing, lacks the element or has an empty code for
            // it.
            if (lookupPlot.FertiDescription.PlotResults != null &&
                lookupPlot.FertiDescription.PlotResults.ContainsKey(element))
            {
                if (!string.IsNullOrEmpty(lookupPlot.FertiDescription.PlotResults[element]?.MainFormulaCode))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Indique s'il faut afficher le message comme quoi la methode ne reconnait pas le dprt de la parcelle
        /// </summary>
        public static bool NeedsShowUnrecognizedMessage(List<Tuple<string, string>> methodDprts)
        {
            // Fixed set of department codes compared as exact strings; a code with extra spaces or
            // without its leading digits does not match.
            var knownDprts = new HashSet<string> { "72", "53", "44", "49", "85" };
            // Each tuple holds a method code in Item1 and a department code in Item2; an empty
            // list gives false.
            foreach (var methodDprt in methodDprts)
            {
                // Only NF and HNormandie entries are checked. Other methods never trigger the
                // message, whatever their department.
                if (IsNFMethod(methodDprt.Item1) || IsHNormandieMethod(methodDprt.Item1))
                {
                    // The first qualifying entry with an unlisted department returns true. For
                    // example, ("NF", "35") returns true, while ("NF", "44") is skipped.
                    if (!knownDprts.Contains(methodDprt.Item2))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dire si la méthode prend en compte le remains ou non
        /// </summary>
        /// <param name="mainFormulaCode">le code de la methode</param>
        /// <returns>true si il faut prendre en compte le remains</returns>
        public static bool IsMethodUsedRemains(string mainFormulaCode){
            // Six main formulas take the remains into account; matching is exact, so anything
            // else, null included, returns false.
            return mainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_NF ||
                   mainFormulaCode == FertiMainFormulaCode.F_X_PCN;
        }

        /// <summary>
        /// Sets one presence flag on the printing parameters according to the N method code. Flags
        /// are only set to 1 and never cleared, so calling this for several plots builds up the set
        /// of methods seen. The param, DocumentParameters and UniqueFieldsParameters must be
        /// non-null.
        /// </summary>
        public static void SetUniqueFieldsPrintingParams(PrintingTaskPVParameters param, string methodCodeN)
        {
            // A null or empty code marks a plot without fertilization plan, through the final else
            // below.
            if (!string.IsNullOrEmpty(methodCodeN))
            {
                // Codes are compared with exact, case-sensitive Equals, and the first matching
                // branch wins, so the order of the branches decides which flag is set.
                if (methodCodeN.Equals(FertiMethodCode.MSW))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasMSWFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.CAPSW))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasCAPSWFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.LOR))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasLORFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.BRET))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasBRETFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.GBRET_GC))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETGCFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.GBRET_PRAIRIE))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETPrairieFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.GBRET_LEGINDUST))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETLegIndusFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.GBRET_FORFAITAIRE))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETForfaitaireFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.GBRET_DEROBEE))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasGBRETDerobeeFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.HNORMANDIE))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasHNORMANDIEFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.NF))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasNFFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.MRA))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasMRAFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.Forfaitaire) || methodCodeN.Equals(FertiMethodCode.ForfaitaireBRET))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.CAUPrairieBret) ||
                         methodCodeN.Equals(FertiMethodCode.CAUPrairieNSNPC) ||
                         methodCodeN.Equals(FertiMethodCode.CAUPrairieCER) ||
                         methodCodeN.Equals(FertiMethodCode.CAUPrairieGE) ||
                         methodCodeN.Equals(FertiMethodCode.CAUPrairieMC) ||
                         methodCodeN.Equals(FertiMethodCode.CAUPrairieLor))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasCAUPrairieFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.PCN))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasPCNFertiPlot = 1;
                }
                else if (methodCodeN.Equals(FertiMethodCode.UnknownMethod))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
                }
                else if (FertiMethodRule.IsInclusiveDoseMethod(methodCodeN))
                {
                    param.DocumentParameters.UniqueFieldsParameters.HasAutreFFertiPlot = 1;
                }
                else
                {
                    // Any other non-empty code is treated as a plot without fertilization plan.
                    param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
                }
            }
            else
            {
                param.DocumentParameters.UniqueFieldsParameters.HasPlotWithoutFertiPlot = 1;
            }
        }
        
        public static bool IsCanolaSeedMethod(string mainFormulaCode)
        {
            // True for four main formulas compared exactly: NF, LOR, PCN and GBRET_GC.
            return mainFormulaCode == FertiMainFormulaCode.F_X_NF
                   || mainFormulaCode == FertiMainFormulaCode.F_X_LOR
                   || mainFormulaCode == FertiMainFormulaCode.F_X_PCN
                   || mainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC;
        }
    }
}
