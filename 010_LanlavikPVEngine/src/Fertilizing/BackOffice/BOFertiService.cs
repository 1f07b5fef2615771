/*
 * Compiles the text of fertilization formulas into computed trees and reports each failure as a
 * business violation carrying a French message. CompileFormulaText compiles one ad-hoc formula for
 * testing. CompileFormulas rebuilds every stored compiled tree through BOFertiDalService.
 * CheckCompile compiles one method's formulas in check mode without saving, then collects the node
 * names held by Compiler. All three go through the private CompileFormula, which lazily builds one
 * Compiler over the shared FertiNodeRecognizerService, so the recognizer's lookup cache persists
 * across calls on the same service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Engine.Fertilizing.Parser;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Parser;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Engine.Fertilizing.BackOffice
{
    public class BOFertiService : ServiceBase, IBOFertiService
    {
        /// <summary>
        /// Owned by this instance and handed to the Compiler, so local codes resolved during one
        /// compilation are served from its cache in later ones.
        /// </summary>
        private readonly FertiNodeRecognizerService _nodeRecognizer = new FertiNodeRecognizerService();
        /// <summary>
        /// Created on first use in CompileFormula and reused afterwards; its CheckMode is
        /// overwritten on each call.
        /// </summary>
        private Compiler _compiler;

        #region private

        /// <summary>
        /// Wraps a single compilation. On success Value holds what Compiler.Compile returned. On
        /// any exception Value stays unset and exactly one Error violation is added, and callers
        /// test IsSuccess to tell the cases apart. Exceptions are caught here and never rethrown.
        /// </summary>
        private BusinessResult<ComputedTree> CompileFormula(ComputedTree formula, bool checkMode = false)
        {
            BusinessResult<ComputedTree> businessResult = new BusinessResult<ComputedTree>();
            string msgResult;

            if (_compiler == null)
                _compiler = new Compiler(_nodeRecognizer);

            // Set before every compile because the compiler is shared; without it, a check-mode
            // call would leave the next normal compile in check mode.
            _compiler.CheckMode = checkMode;
            
            try
            {
                businessResult.Value = _compiler.Compile(formula);
            }
            catch (ParseException ex)
            {
                // Parser errors are labelled by ErrorKind. A kind outside the five handled here
                // yields an empty message, and all of them are recorded under Undefined rather
                // than a parser-specific kind.
                if (ex.ErrorKind == BusinessErrorKindsPV.Parser.Comment)
                    msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "COMMENTAIRE - Erreur dans la formule {0} :\n  {1}\n  avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                else if (ex.ErrorKind == BusinessErrorKindsPV.Parser.Lexical)
                    msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "LEXIC - Erreur dans la formule {0} :\n  {1}\n  avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                else if (ex.ErrorKind == BusinessErrorKindsPV.Parser.Syntax)
                    msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SYNTAXE - Erreur dans la formule {0} :\n  {1}\n  avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                else if (ex.ErrorKind == BusinessErrorKindsPV.Parser.MissingChild)
                    msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SYNTAXE - Noeud enfant manquant dans la formule {0} :\n {1}\n avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                else if (ex.ErrorKind == BusinessErrorKindsPV.Parser.MissingIfChild)
                    msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SYNTAXE - Noeud enfant manquant (souvent le else) dans un des noeuds If de la formule {0} :\n {1}\n avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                else
                    msgResult = "";

                businessResult.Violations.Add(BusinessErrorKindsPV.Undefined, BusinessViolationLevel.Error, msgResult);
            }
            catch (UnknownVariableException ex)
            {
                // Unknown variables and type mismatches keep their own parser error kinds, unlike
                // the ParseException branch above.
                msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "VARIABLE - Erreur dans la formule {0} :\n  {1}\n  avec le message suivant :{2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                businessResult.Violations.Add(BusinessErrorKindsPV.Parser.UnknownVariable, BusinessViolationLevel.Error, msgResult);
            }
            catch (MatchTypeException ex)
            {
                msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "CONCORDANCE DE TYPE - Erreur dans la formule {0} :\n  {1}\n  avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                businessResult.Violations.Add(BusinessErrorKindsPV.Parser.MatchType, BusinessViolationLevel.Error, msgResult);
            }
            catch (Exception ex)
            {
                // Any other exception raised during compilation becomes an unexpected-error
                // violation instead of propagating to the caller.
                msgResult = string.Format(System.Globalization.CultureInfo.InvariantCulture, "ERREUR INATTENDUE dans la formule {0} :\n  {1}\n  avec le message suivant : {2}", formula.FertiVariableDescriptionCode, formula.FormulaText, ex.Message);
                businessResult.Violations.Add(BusinessErrorKindsPV.Undefined, BusinessViolationLevel.Error, msgResult);
            }

            return businessResult;
        }

        #endregion

        #region IBOFertiService Members

        /// <summary>
        /// Méthode permettant de compiler une formule unique (à titre de test seulement)
        /// </summary>
        /// <param name="formulaText">Le texte d'entré de la formule</param>
        /// <returns>La variable businessResult contenant les éventuelles erreurs de compilation.</returns>  
        public BusinessResult CompileFormulaText(string formulaText)
        {
            BusinessResult businessResult = new BusinessResult();
            BusinessResult<ComputedTree> formDirection;

            // The placeholder code "Test" only appears in violation messages. The returned
            // BusinessResult is non-generic, so the compiled tree is not handed back to the
            // caller.
            ComputedTree formula = new ComputedTree
            {
                FertiVariableCode = "Test",
                FertiVariableDescriptionCode = "Test",
                FormulaText = formulaText
            };

            formDirection = CompileFormula(formula);
            businessResult.Merge(formDirection);

            return businessResult;
        }

        /// <summary>
        /// Méthode permettant de compiler toutes les formules.
        /// </summary>
        /// <param name="businessResult">Le résultat de la comilation. Contient les erreur dans la propriété Violations. </param>
        /// <param name="formulaCount">Le nombre de formules en base.</param>
        /// <param name="compiledFormulaCount">Le nombre de formules compilées.</param>
        public void CompileFormulas(out BusinessResult businessResult, out int formulaCount, out int compiledFormulaCount)
        {
            BOFertiDalService businessObjectFerti = new BOFertiDalService();

            businessResult = new BusinessResult();

            ComputedTreeCollection computedTreesToDelete;
            FertiEngineFilter filter;
            ComputedTreeCollection computedTreesToSave = new ComputedTreeCollection();
            BusinessResult<ComputedTree> formDirection;

            // Suppression des formules compilées existantes
            BusinessResult businessResultDelete = businessObjectFerti.DeleteComputedTrees();
            // Deletion runs first and its outcome is merged but not checked, so loading and
            // recompiling continue even if deletion reported violations.
            businessResult.Merge(businessResultDelete);

            filter = new FertiEngineFilter { FertiInfoLevel = FertiInfoLevels.FormulaTextInfo };
            // computedTreesToDelete receives the stored formulas at FormulaTextInfo level with no
            // MethodId set, and load violations go straight into businessResult.
            computedTreesToDelete = businessObjectFerti.LoadFormulas(filter, businessResult);
            formulaCount = computedTreesToDelete.Count();

            foreach (ComputedTree formula in computedTreesToDelete)
            {
                formDirection = CompileFormula(formula);

                // Only successful formulas get a RootNode and are queued for saving; a failed one
                // only contributes its violation. Example: 10 loaded and 2 fail gives formulaCount
                // 10, compiledFormulaCount 8, and 8 trees saved.
                if (formDirection.IsSuccess)
                {
                    formula.RootNode = formDirection.Value != null ? formDirection.Value.RootNode : null;
                    computedTreesToSave.Add(formula);
                }
                else
                {
                    businessResult.Merge(formDirection);
                }
            }

            compiledFormulaCount = computedTreesToSave.Count();

            // SaveComputedTrees is skipped when nothing compiled, for instance when no formulas
            // were loaded or all of them failed.
            if (compiledFormulaCount > 0)
            {
                BusinessResult businessResultSave = new BusinessResult();
                businessObjectFerti.SaveComputedTrees(computedTreesToSave, businessResultSave);
                businessResult.Merge(businessResultSave);
            }
        }

        /// <summary>
        /// Dry-run compilation of the formulas of the method named by methodCode. Counts are filled
        /// in, and trees get a RootNode in memory only; nothing is saved or deleted. Violations
        /// gathered here stay in a local result and are not returned.
        /// </summary>
        public void CheckCompile(string methodCode, out int formulaCount, out int compiledFormulaCount, out List<string> tableNodes, out List<string> variableNodes)
        {
            compiledFormulaCount = 0;
            formulaCount = 0;
            tableNodes = null;
            variableNodes = null;

            // When methodCode.IsNullOrEmpty() is true, this returns before any lookup, with both
            // counts 0 and both lists null.
            if (methodCode.IsNullOrEmpty())
                return;

            BusinessResult businessResult = new BusinessResult();
            FertiEngineFilter filter;
            ComputedTreeCollection computedTreesToCheck;

            BOFertiDalService businessObjectFerti = new BOFertiDalService();

            BusinessResult<Guid> businessResultMethode = businessObjectFerti.GetFertiMethodId(methodCode);
            businessResult.Merge(businessResultMethode);

            // Formulas are loaded only when the method id lookup succeeded, and compiled only when
            // loading also succeeded; otherwise both counts stay 0.
            if (businessResult.IsSuccess)
            {
                filter = new FertiEngineFilter
                {
                    FertiInfoLevel = FertiInfoLevels.FormulaTextInfo,
                    MethodId = businessResultMethode.Value
                };
                BusinessResult businessResultLoadFormulas = new BusinessResult();
                computedTreesToCheck = businessObjectFerti.LoadFormulas(filter, businessResultLoadFormulas);
                businessResult.Merge(businessResultLoadFormulas);

                if (businessResult.IsSuccess)
                {
                    formulaCount = computedTreesToCheck.Count();

                    BusinessResult<ComputedTree> formDirection;

                    foreach (ComputedTree formula in computedTreesToCheck)
                    {
                        // checkMode true is set on the shared compiler, and CompileFormula resets
                        // it on the next call.
                        formDirection = CompileFormula(formula, checkMode: true);

                        if (formDirection.IsSuccess)
                        {
                            formula.RootNode = formDirection.Value != null ? formDirection.Value.RootNode : null;
                            compiledFormulaCount++;
                        }
                        else
                        {
                            businessResult.Merge(formDirection);
                        }
                    }
                }
            }

            // This runs even after a failed lookup, so the lists come from whatever the static
            // Compiler.ParsedNodesByType holds at that point, not from state of this instance.
            variableNodes = new List<string>();
            foreach (var nodeByType in Compiler.ParsedNodesByType)
            {
                if (nodeByType.Key == NodeType.TableNode)
                {
                    // The TableNode list is taken as the same list reference. If no TableNode key
                    // exists, tableNodes stays null while variableNodes is at least an empty list.
                    tableNodes = nodeByType.Value;
                }
                else
                {
                    // All other node types are merged without duplicates: ["A","B"] followed by
                    // ["B","C"] gives ["A","B","C"].
                    variableNodes = variableNodes.Union(nodeByType.Value).ToList();
                }
            }
        }

        /// <summary>
        /// These three members add nothing of their own; each returns the result of the matching
        /// static BOFertiDalService method, and GetInjectedData passes null as the first argument.
        /// </summary>
        public BusinessResult<List<string>> GetFertiCropWithoutMethod()
        {
            return BOFertiDalService.GetFertiCropWithoutMethod();
        }

        public BusinessResult<List<KeyValuePair<string, int>>[]> GetInjectedDataNumber()
        {
            return BOFertiDalService.GetInjectedDataNumber();
        }

        public BusinessResult<List<string>[]> GetInjectedData(string methodCode)
        {
            return BOFertiDalService.GetInjectedData(null, methodCode);
        }

        #endregion
    }

    #region FertiEngineFilter

    /// <summary>
    /// Criteria passed to BOFertiDalService.LoadFormulas. This service always sets FertiInfoLevel,
    /// sets MethodId only in CheckCompile, and never sets MainFormula, which keeps its default of
    /// false.
    /// </summary>
    public class FertiEngineFilter
    {
        #region private

        private FertiInfoLevels _fertiInfoLevel;
        private Guid? _methodId;
        private bool _mainFormula;
        #endregion

        #region public

        public FertiInfoLevels FertiInfoLevel
        {
            get { return _fertiInfoLevel; }
            set { _fertiInfoLevel = value; }
        }

        public Guid? MethodId
        {
            get { return _methodId; }
            set { _methodId = value; }
        }


        public bool MainFormula
        {
            get { return _mainFormula; }
            set { _mainFormula = value; }
        }
        #endregion
    }

    #endregion
}
