/*
 * Turns a list of static rights into a separate list of derived rights, each one a FunctionPV.
 * GetComputedFunctions checks its input and then joins three passes in order. The first pass makes
 * prefixed copies of rights that carry any countersigning kind. The second is a long fixed run of
 * FunctionsFromComputedRightsCalculator calls, some gathered into helper methods by area. The
 * third is the FunctionsWithSettingModeCalculator calls run at PVContextLevel.Global. Each pass
 * shares one parameter object that wraps the caller's list, and the class is static and has no
 * fields. The simplest derived rights are built here by MakeBoolFct or AddCalculatedRight, which
 * grant Action only when none of the listed static rights has type None.
 */
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Aide au calcul des droits calculé
    /// </summary>
    public static class ComputedFunctionHelper
    {
        /// <summary>
        /// Déduit des droits les droits calculés utilisées par l'application cliente.
        /// </summary>
        /// <param name="functions">la liste des droits statiques.</param>
        /// <param name="customerKind">l'urbanisation client.</param>
        /// <param name="currentConfigurationType">le type de configuration du pc.</param>
        /// <param name="mobilityMode">le type de mobilité.</param>
        /// <param name="activities">les activités de licence</param>
        /// <returns>la liste des droits calculés.</returns>
        public static List<FunctionPV> GetComputedFunctions(
            List<FunctionPV> functions,
            CustomerKind customerKind,
            ConfigurationType currentConfigurationType,
            OrganismMobilityMode mobilityMode,
            ActivityCollection activities)
        {
            // The null check runs before any list is built, so a null input fails at once with
            // ArgumentNullException rather than with a NullReferenceException in the first loop.
            // The private helpers below do not check again and rely on this guard. An empty list
            // is accepted: the linked-concept pass then yields nothing, while every calculator
            // call still runs and appends its result.
            CheckNullParameter(functions, "functions");

            // The output is a fresh list, and this method never adds to the caller's functions
            // list. Derived rights are therefore returned on their own, and the static rights stay
            // in the list they came in.
            List<FunctionPV> computedFunctions = new List<FunctionPV>();

            // The three passes are appended in a fixed order: linked-concept copies first, then
            // the rights computed from static rights, then the setting-mode rights. Each pass
            // reads the same static list, and none of them is given the list built so far. The
            // order of the passes therefore decides where each entry sits in the result.
            computedFunctions.AddRange(ComputeLinkedConceptFunctions(functions));
            // mobilityMode and activities are used only in this pass; the setting-mode pass below
            // takes neither of them.
            computedFunctions.AddRange(
                ComputeFunctionsFromComputedRights(
                    functions,
                    customerKind,
                    currentConfigurationType,
                    mobilityMode,
                    activities));
            // On this path the setting level is fixed to PVContextLevel.Global. Callers that need
            // another level call ComputeFunctionsWithSettingMode directly with their own value.
            // Because that method is public, it repeats the null check itself.
            computedFunctions.AddRange(
                ComputeFunctionsWithSettingMode(functions, customerKind, PVContextLevel.Global, currentConfigurationType));

            // Nothing here removes duplicates. If two passes, or two static rights, yield the same
            // Id, both entries stay in the returned list.
            return computedFunctions;
        }

        /// <summary>
        /// Calcul des droits qui dependent du mode de settings en argument
        /// </summary>
        /// <param name="functions">la liste des droits statiques.</param>
        /// <param name="customerKind">l'urbanisation client.</param>
        /// <param name="settingMode">Le mode de settings actif</param>
        /// <param name="currentConfigurationType">le type de configuration du pc.</param>
        /// <returns>la liste des droits calculés.</returns>
        public static List<FunctionPV> ComputeFunctionsWithSettingMode(
            List<FunctionPV> functions, 
            CustomerKind customerKind, 
            PVContextLevel settingMode, 
            ConfigurationType currentConfigurationType)
        {
            // This method is public and can be called without going through GetComputedFunctions,
            // so it checks functions itself. A null list throws before the parameter object is
            // built.
            CheckNullParameter(functions, "functions");

            // Starts empty and gets exactly one entry per calculator call below. For any non-null
            // input this method therefore returns the same number of entries, in the same order.
            List<FunctionPV> computedFunctions = new List<FunctionPV>();
            // One parameter object carries the static list, customer kind, setting level and
            // configuration type to every calculator call below, so all of them read the same
            // inputs. Mobility mode and licence activities are not part of this object.
            FunctionsWithSettingModeCalculatorParameter parameter = new FunctionsWithSettingModeCalculatorParameter
            {
                Functions = functions,
                CurrentCustomerKind = customerKind,
                SettingMode = settingMode,
                CurrentConfigurationType = currentConfigurationType
            };

            // Each call appends exactly one entry, whatever the calculator returns. The result
            // therefore has one slot per call, and its length does not depend on the content of
            // functions. The order of the calls is the order of the returned entries.
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionClientSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunction10262(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionSettings162(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionDiagnosisSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionImperialCountryAndClientSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionPlotSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionUpdatesSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionConfigUpdater(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionGroupPrintingSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionSpeSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionSpreadingPlanSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionPlotUserSettings(parameter));
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionSamlSettings(parameter));
            // This is the last setting-mode call. Another calculator would need its own Add here,
            // and its place in this sequence would become its place in the result.
            computedFunctions.Add(FunctionsWithSettingModeCalculator.CalculateFunctionMinimalDoseSettings(parameter));

            // Returned either to GetComputedFunctions, which appends it last of the three passes,
            // or straight to a direct caller with whatever setting level that caller chose.
            return computedFunctions;
        }

        /// <summary>
        /// Déduit des droits les droits calculé de concept liés.
        /// </summary>
        /// <param name="functions">la liste des droits statiques.</param>
        /// <returns>la liste des droits calculés des concepts liés.</returns>
        private static List<FunctionPV> ComputeLinkedConceptFunctions(List<FunctionPV> functions)
        {
            // Starts empty, so a static list with no countersigning-kind rights gives an empty
            // result. GetComputedFunctions then appends that empty list, which adds nothing.
            List<FunctionPV> computedFunctions = new List<FunctionPV>();

            // Each static right is visited once, in list order, and yields at most one derived
            // right. The result follows the input order and never has more entries than the input.
            // A null element would fail on the RightKind read with NullReferenceException.
            foreach (FunctionPV function in functions)
            {
                /* Si le droit sur la ressource possède le type lié à une référentielle,
                 * on ajoute un droit calculé sur un type lié au concept.
                 * Autrement on ajoute un droit calculé avec le meme droit et modification que la ressource
                 * mais avec le type lié au concept .*/
                if ((function.RightKind & (RightKinds.Countersigning | RightKinds.SecondaryCountersigning
                    | RightKinds.QuaternaryCountersigning | RightKinds.QuintaryCountersigning)) != 0)
                {
                    // RightKind is a flag set, and the mask test above passes when any one of the
                    // four countersigning flags is set, whatever other flags come with them. Among
                    // those rights, one whose type is Countersigning becomes an Action right with
                    // Modification forced to 1; any other type is copied as it is. Example: Id
                    // "42" with RightType Countersigning gives Id "C_LinkedConcept_42", RightType
                    // Action, Modification 1.
                    if (function.RightType == RightType.Countersigning)
                    {
                        // Only Id, AddFromReferential, Modification, RightKind and RightType are
                        // set; Label and any other property keep their defaults. RightKind is
                        // copied unchanged, so the derived right still carries the countersigning
                        // flags that selected it.
                        computedFunctions.Add(
                        new FunctionPV()
                        {
                            Id = "C_LinkedConcept_" + function.Id,
                            AddFromReferential = function.AddFromReferential,
                            Modification = 1,
                            RightKind = function.RightKind,
                            RightType = RightType.Action
                        });
                    }
                    else
                    {
                        // Same shape as the branch above, except that Modification and RightType
                        // are copied from the static right, so the derived right keeps both.
                        // Example: Id "7" with RightType Action yields "C_LinkedConcept_7" with
                        // RightType Action and the same Modification. Two static rights with the
                        // same Id give two derived rights with the same prefixed Id.
                        computedFunctions.Add(
                        new FunctionPV()
                        {
                            Id = "C_LinkedConcept_" + function.Id,
                            AddFromReferential = function.AddFromReferential,
                            Modification = function.Modification,
                            RightKind = function.RightKind,
                            RightType = function.RightType
                        });
                    }
                }
            }

            // Entries come back in input order, one per static right that passed the
            // countersigning mask.
            return computedFunctions;
        }

        /// <summary>
        /// Construit les droits calculés à partir des premières occurences de droits calculés
        /// sur les droits statiques.
        /// </summary>
        /// <param name="functions">la liste des droits statiques.</param>
        /// <param name="customerKind">l'urbanisation client.</param>
        /// <param name="currentConfigurationType">le type de configuration du pc choisi par l'utilisateur.</param>
        /// <param name="mobilityMode">le mode nomade de l'exploitation</param>
        /// <param name="activities">les activités de licence</param>
        /// <returns>la liste des droits calculés calculé à partir des droits statiques.</returns>
        private static List<FunctionPV> ComputeFunctionsFromComputedRights(
            List<FunctionPV> functions,
            CustomerKind customerKind,
            ConfigurationType currentConfigurationType,
            OrganismMobilityMode mobilityMode,
            ActivityCollection activities)
        {
            // Unlike the setting-mode parameter, this one carries the mobility mode. Licence
            // activities are kept out of it and passed separately to the one call that uses them.
            List<FunctionPV> computedFunctions = new List<FunctionPV>();
            // The caller's list is assigned by reference, not copied. Every calculator in this
            // pass therefore sees the same list object that GetComputedFunctions received.
            FunctionsFromComputedRightsCalculatorParameter parameter = new FunctionsFromComputedRightsCalculatorParameter
            {
                Functions = functions,
                CurrentCustomerKind = customerKind,
                CurrentConfigurationType = currentConfigurationType,
                CurrentMobilityMode = mobilityMode
            };

            // Every call below receives the same parameter object. Each Add appends one entry
            // whatever the calculator returns, so the list grows by exactly one per call. The
            // calls are not in numeric order of their names; their sequence sets only the order of
            // entries in the result.
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10221(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10222(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10223(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10224(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10225(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10226(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10227(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10228(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10229(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10230(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10232(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10233(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10234(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10235(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10236(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10237(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10238(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10239(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10240(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10241(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10243(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10244(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10245(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10246(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10247(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10403(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10404(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10248(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10249(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10250(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10251(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10252(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10253(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10254(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10258(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10255(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10256(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10263(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10264(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10289(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10357(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10358(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionReversed13(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionCompanyMaster(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionReversed114(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10231(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10242(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionComputeSpe(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionComputeSpreadingPlan(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionUpdatePlotSpe(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionComputeZnt(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10469(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10470(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10471(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10481(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10487(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10501(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10540(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionThemesEco(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionThemesFerti(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunctionThemesIft(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10544(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10538(parameter));
            // AddCalculatedRight appends to this list directly instead of returning a value. Here
            // "10556" is granted as Action only if neither "19" nor "150" has type None. If "19"
            // is None, the loop stops there and "150" is not looked up. Either way, exactly one
            // entry with Id "10556" is appended.
            computedFunctions.AddCalculatedRight(parameter, "10556", "Droit sur la saisie facture de cession", "19", "150");
            // Same rule for "10569" with the required rights "138" and "66". Both must be other
            // than None for the entry to be Action; otherwise it is added with RightType None and
            // is never left out.
            computedFunctions.AddCalculatedRight(parameter, "10569", "Droit sur les certifications environnementales", "138", "66");
            // The sequence of single calculator calls goes on after the two locally built rights.
            // Their places in the output follow the order written.
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10585(parameter));
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10587(parameter));

            // Each area helper returns its own list, built from the same parameter. AddRange keeps
            // each helper's internal order, so the output runs through document, report, category,
            // variable, IE and document-kind entries in turn.
            computedFunctions.AddRange(ComputeDocumentFunctions(parameter));
            computedFunctions.AddRange(ComputeReportFunctions(parameter));
            computedFunctions.AddRange(ComputeDocumentCategoryFunctions(parameter));
            computedFunctions.AddRange(ComputeVariableFunctions(parameter));
            computedFunctions.AddRange(ComputeIEFunctions(parameter));
            computedFunctions.AddRange(ComputeDocumentKindFunctions(parameter));

            // activities reaches only this call. It is not stored in the parameter object, so no
            // other calculator in this pass is given the licence activities.
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10557(parameter, activities));
            // The last entry of this pass; nothing after it filters or sorts, so the entries keep
            // the order of the calls above.
            computedFunctions.Add(FunctionsFromComputedRightsCalculator.CalculateConsentAdminRight(parameter));

            // Handed back to GetComputedFunctions, which places it after the linked-concept copies
            // and before the setting-mode rights.
            return computedFunctions;
        }

        /// <summary>
        /// Construit les droits qui ont pour modifier le besoin que tous les droits qu'ils calculent
        /// soit presents.
        /// </summary>
        /// <param name="computedFunctions">la liste des droits computés actuels à compléter</param>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <param name="rightId">L'id du droit.</param>
        /// <param name="rightLabel">La désignation du droit.</param>
        /// <param name="rights">les droits statiques nécessaires au calcul du droit calculé.</param>
        internal static void AddCalculatedRight(
            this List<FunctionPV> computedFunctions,
            FunctionsFromComputedRightsCalculatorParameter parameter,
            string rightId,
            string rightLabel,
            params string[] rights)
        {
            // The right starts as a granted action of kind With. The loop below can only lower it
            // to None, never raise it, so one absent prerequisite is enough to deny it. Only Id,
            // Label, RightType and RightKind are set; other properties keep their defaults.
            FunctionPV function = new FunctionPV()
            {
                Id = rightId,
                Label = rightLabel,
                RightType = RightType.Action,
                RightKind = RightKinds.With,
            };

            // Prerequisites are looked up in the static list held by the parameter, not in
            // computedFunctions. A computed right therefore cannot serve as a prerequisite through
            // this helper.
            List<FunctionPV> functions = parameter.Functions;

            // The length is read once, before the loop. With an empty rights array the loop does
            // not run and the right stays Action. A null array passed explicitly, instead of
            // through params, would throw on rights.Length.
            for (int i = 0, length = rights.Length; i < length; i++)
            {
                // A prerequisite counts as absent when IsRightTypeNone reports type None for its
                // id in the static list. The first such id decides the result.
                if (FunctionManagerHelper.IsRightTypeNone(functions, rights[i]))
                {
                    // The right is marked None rather than removed, so the one-entry-per-call rule
                    // holds: the Id is still present, only denied.
                    function.RightType = RightType.None;
                    // Stopping at the first absent prerequisite is enough, because the result can
                    // no longer change; later ids are not looked up.
                    break;
                }
            }

            // The entry is appended in both cases, so the caller's list always grows by exactly
            // one. A denied right appears with RightType None rather than being left out.
            computedFunctions.Add(function);
        }

        /// <summary>
        /// Construit les droits calculé sur les documents.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeDocumentFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Calculator results and locally built rights go into this one list in a single
            // sequence. The way they are interleaved here is the order in which they reach the
            // caller.
            List<FunctionPV> functionPVs = new List<FunctionPV>();

            // Read only by the MakeBoolFct conditions below; the calculator calls get the same
            // list through the parameter.
            List<FunctionPV> functions = parameter.Functions;

            // Each call adds exactly one entry, whatever the calculator returns. The size of this
            // list therefore does not depend on which static rights are present.
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10005(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10004(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10003(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10001(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10002(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10011(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10008(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10009(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10010(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10012(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10007(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10013(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10326(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10014(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10015(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10426(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10006(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10017(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10018(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10030(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10033(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10034(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10031(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10032(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10026(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10025(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10027(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10023(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10028(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10029(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10039(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10041(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10040(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10038(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10036(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10037(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10327(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10035(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10043(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10044(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10042(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10046(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10047(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10048(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10049(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10050(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10053(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10054(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10424(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10055(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10056(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10052(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10051(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10058(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10059(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10045(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10060(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10016(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10019(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10020(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10021(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10022(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10137(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10138(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10209(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10215(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10202(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10203(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10211(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10204(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10205(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10206(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10207(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10213(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10216(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10217(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10218(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10208(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10057(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10210(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10212(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10214(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10201(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10259(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10260(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10220(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10268(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10266(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10293(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10294(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10295(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10296(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10297(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10298(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10299(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10300(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10360(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10313(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10316(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10317(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10321(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10322(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10323(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10332(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10376(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10377(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10378(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10379(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10375(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10391(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10392(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10393(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10394(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10390(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10343(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10401(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10406(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10337(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10338(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10339(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10413(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10432(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10399(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10396(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10447(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10348(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10349(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10350(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10452(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10458(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10460(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10463(parameter));

            // Droits sur les éditions Comparaison des opérations
            functionPVs.Add(MakeBoolFct("10472", "Droit sur l'édition Comparaison des opérations par parcelle",
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));
            // This right and the three around it share one condition: each is granted only while
            // static right "143" is not of type None. Granting or withholding "143" therefore
            // switches all four together. It also switches 10567 below and the matching form and
            // family rights built with the same test in ComputeReportFunctions and
            // ComputeDocumentKindFunctions.
            functionPVs.Add(MakeBoolFct("10474", "Droit sur l'édition Comparaison des opérations par variété",
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));
            functionPVs.Add(MakeBoolFct("10476", "Droit sur l'édition Comparaison des opérations par culture",
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));
            functionPVs.Add(MakeBoolFct("10478", "Droit sur l'édition Comparaison des opérations détail des opérations",
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));


            // The calculator sequence resumes after the locally built rights; these calls take the
            // same parameter as the ones above.
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10483(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10486(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10498(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10499(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10500(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10492(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10509(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10510(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10519(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10526(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10489(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10554(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10565(parameter));
            // Both conditions must hold: "99" and "35" must each have a type other than None. If
            // "99" is None, the && stops there and "35" is not looked up. The entry is still
            // added, with RightType None.
            functionPVs.Add(MakeBoolFct("10552", "Droit sur l'édition planning de récolte",
                !FunctionManagerHelper.IsRightTypeNone(functions, "99") &&
                !FunctionManagerHelper.IsRightTypeNone(functions, "35")));
            // Tied only to "143", like the four comparison rights above, so it is denied whenever
            // "143" has type None.
            functionPVs.Add(MakeBoolFct("10567", "Droit sur l'édition Bilan des opérations par opération",
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));
            // Granted only while "285" is not None. Its companion right 10536 also requires "143".
            functionPVs.Add(MakeBoolFct("10534", "Droit sur l'édition carnet d'entretien",
                !FunctionManagerHelper.IsRightTypeNone(functions, "285")));
            // Needs both "285" and "143"; if either has type None, the right is built as None.
            // Whenever this right is Action, the condition of 10534 above holds as well, so 10534
            // is also Action.
            functionPVs.Add(MakeBoolFct("10536", "Droit sur l'édition coût des carnets d'entretien",
                !FunctionManagerHelper.IsRightTypeNone(functions, "285") &&
                !FunctionManagerHelper.IsRightTypeNone(functions, "143")));
            // 10575, 10576 and 10589 in this list all use the same test on "269". So do related
            // entries in the report, category and document-kind helpers, so this one static right
            // governs all of them.
            functionPVs.Add(MakeBoolFct("10575", "Droit sur l'édition Canada GAP H1",
                !FunctionManagerHelper.IsRightTypeNone(functions, "269")));
            functionPVs.Add(MakeBoolFct("10576", "Droit sur l'édition Canada GAP H2",
                !FunctionManagerHelper.IsRightTypeNone(functions, "269")));
            // Calculator calls and MakeBoolFct entries are mixed freely; only their order of
            // appearance sets their order in the result.
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10581(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10582(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10583(parameter));
            functionPVs.Add(FunctionsFromComputedRightsCalculator.CalculateFunction10586(parameter));
            // The same "269" test as 10575 and 10576 above, placed after the calculator calls so
            // that it comes last in this list.
            functionPVs.Add(MakeBoolFct("10589", "Droit sur l'édition Canada GAP H3",
                !FunctionManagerHelper.IsRightTypeNone(functions, "269")));

            // The returned list holds one entry per call and per MakeBoolFct above, in the order
            // written, including entries whose RightType is None.
            return functionPVs;
        }

        /// <summary>
        /// Construit les droits calculé sur les états.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeReportFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Kept in a local so the MakeBoolFct conditions in the initializer can test the static
            // rights directly; the calculator entries read the same list through parameter.
            List<FunctionPV> functions = parameter.Functions;

            // The collection initializer calls Add for each element in the order written, so
            // element order is result order. A few calls, such as CalculateFunction10074, take no
            // argument and are not given the static rights. The MakeBoolFct form rights 10473 to
            // 10479 use the same "143" test as the report rights 10472 to 10478. The map rights
            // 10513, 10515 and 10517 each need their own static right plus "114".
            return new List<FunctionPV>
            {
                FunctionsFromComputedRightsCalculator.CalculateFunction10064(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10063(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10065(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10066(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10103(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10104(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10095(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10094(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10069(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10101(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10067(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10068(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10070(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10325(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10071(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10125(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10126(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10127(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10128(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10131(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10132(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10425(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10072(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10073(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10139(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10140(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10075(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10088(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10113(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10077(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10100(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10105(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10106(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10107(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10108(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10109(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10364(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10110(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10111(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10112(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10114(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10076(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10115(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10324(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10079(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10080(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10081(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10083(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10099(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10098(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10082(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10116(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10117(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10119(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10120(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10118(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10090(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10091(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10096(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10097(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10085(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10427(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10086(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10087(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10129(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10130(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10141(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10074(),
                FunctionsFromComputedRightsCalculator.CalculateFunction10078(),
                FunctionsFromComputedRightsCalculator.CalculateFunction10089(),
                FunctionsFromComputedRightsCalculator.CalculateFunction10102(),
                FunctionsFromComputedRightsCalculator.CalculateFunction10134(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10135(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10123(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10124(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10191(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10197(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10184(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10185(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10194(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10186(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10187(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10188(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10189(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10195(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10198(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10199(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10200(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10190(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10219(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10136(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10192(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10193(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10196(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10183(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10133(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10121(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10122(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10265(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10267(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10301(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10302(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10303(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10304(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10305(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10306(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10307(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10308(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10359(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10312(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10318(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10319(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10320(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10331(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10368(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10369(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10367(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10370(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10372(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10373(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10371(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10374(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10366(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10383(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10384(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10382(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10385(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10387(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10388(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10386(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10389(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10381(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10342(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10400(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10407(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10334(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10335(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10336(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10412(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10433(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10398(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10395(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10438(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10439(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10445(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10345(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10346(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10347(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10451(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10457(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10459(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10462(parameter),

                // Ajout des droits sur les formes d'édition
                MakeBoolFct("10473", "Droit sur la forme Comparaison des opérations par parcelle",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),
                MakeBoolFct("10475", "Droit sur la forme Comparaison des opérations par variété",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),
                MakeBoolFct("10477", "Droit sur la forme Comparaison des opérations par culture",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),
                MakeBoolFct("10479", "Droit sur la forme Comparaison des opérations détail des opérations",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),

                FunctionsFromComputedRightsCalculator.CalculateFunction10482(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10484(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10485(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10495(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10496(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10497(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10493(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10494(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10507(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10508(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10518(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10528(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10529(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10525(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10504(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10505(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10506(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10490(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10564(parameter),
                MakeBoolFct("10513", "Droit sur l'édition Plan des îlots", 
                    !FunctionManagerHelper.IsRightTypeNone(functions, "24") && 
                    !FunctionManagerHelper.IsRightTypeNone(functions, "114")),
                MakeBoolFct("10515", "Droit sur l'édition Plan des parcelles cadastrales",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "181") &&
                    !FunctionManagerHelper.IsRightTypeNone(functions, "114")),
                MakeBoolFct("10517", "Droit sur l'édition Plan des analyses de sol",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "6") &&
                    !FunctionManagerHelper.IsRightTypeNone(functions, "114")),

                // Ajout des droits sur les formes d'états
                MakeBoolFct("10546", "Droit sur la famille d'édition Déclaration PAC",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "138")),
                MakeBoolFct("10547", "Droit sur la forme Descriptif des parcelles",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "138")),
                MakeBoolFct("10548", "Droit sur l'édition Descriptif des parcelles",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "138")),
                MakeBoolFct("10553", "Droit sur la forme planning de récolte",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "99") &&
                    !FunctionManagerHelper.IsRightTypeNone(functions, "35")),
                MakeBoolFct("10568", "Droit sur la forme Bilan des opérations par opération",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),
                MakeBoolFct("10577", "Droit sur la forme Canada GAP H1",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "269")),
                MakeBoolFct("10578", "Droit sur la forme Canada GAP H2",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "269")),
                FunctionsFromComputedRightsCalculator.CalculateFunction10580(parameter)
            };
        }

        /// <summary>
        /// Construit les droits calculé sur les catégories.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeDocumentCategoryFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Used only by the single MakeBoolFct entry at the end of the initializer.
            List<FunctionPV> functions = parameter.Functions;

            // One entry per element, in the order written. The last entry, 10579, is granted only
            // while "269" is not None, the same test used for the other rights built on "269" in
            // this class.
            return new List<FunctionPV>
            {
                FunctionsFromComputedRightsCalculator.CalculateFunction10172(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10170(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10171(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10173(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10174(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10175(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10176(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10341(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10361(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10340(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10351(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10537(parameter),

                MakeBoolFct("10579", "Droit sur la catégorie d'édition Canada GAP H2",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "269")),
            };
        }

        /// <summary>
        /// Construit les droits calculé sur les variables.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeVariableFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Unlike its neighbours, this helper builds no rights locally. Every entry comes from
            // a calculator call, so no local lookup in the static list is needed.
            return new List<FunctionPV>
            {
                FunctionsFromComputedRightsCalculator.CalculateFunction10061(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10062(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10309(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10414(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10415(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10421(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10442(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10443(parameter)
            };
        }

        /// <summary>
        /// Construit les droits calculé sur les IEs.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeIEFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // All entries come from calculator calls, one per element, in the order written.
            // CalculateFunction10158 takes no argument and is not given the static rights. The
            // CalcultateFunction calls are appended the same way as the others.
            return new List<FunctionPV>
            {
                FunctionsFromComputedRightsCalculator.CalculateFunction10144(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10147(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10149(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10150(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10142(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10143(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10145(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10146(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10148(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10151(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10152(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10153(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10154(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10157(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10159(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10160(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10167(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10168(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10169(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10182(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10257(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10261(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10158(),
                FunctionsFromComputedRightsCalculator.CalculateFunction10310(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10315(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10328(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10329(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10344(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10356(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10429(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10428(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10430(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10461(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10416(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10434(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10437(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10440(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10441(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10464(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10465(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10466(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10467(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10468(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10363(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10502(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10503(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10511(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10522(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10521(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10520(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10531(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10560(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10570(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10572(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10573(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10584(parameter)
            };
        }

        /// <summary>
        /// Construit les droits calculé sur les types de documents.
        /// </summary>
        /// <param name="parameter">Le paramm calcul de droit.</param>
        /// <returns>la liste de renvoi</returns>
        private static List<FunctionPV> ComputeDocumentKindFunctions(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // Read by the MakeBoolFct family entries; the calculator calls get the same list
            // through parameter.
            List<FunctionPV> functions = parameter.Functions;

            // The family rights built here use the same conditions as the matching report and form
            // rights. 10480 uses "143"; 10512, 10514 and 10516 use "24", "181" or "6", each
            // combined with "114"; 10551 uses "99" and "35"; 10574 uses "269". Identical
            // conditions keep each family, form and report entry at the same RightType for a given
            // static list. Editing one condition alone lets them differ.
            return new List<FunctionPV>
            {
                FunctionsFromComputedRightsCalculator.CalculateFunction10269(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10270(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10271(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10272(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10273(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10274(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10277(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10278(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10275(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10279(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10280(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10276(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10281(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10282(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10283(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10284(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10285(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10286(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10287(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10288(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10290(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10291(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10292(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10311(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10330(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10365(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10380(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10405(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10411(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10397(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10402(parameter),
                FunctionsFromComputedRightsCalculator.CalcultateFunction10431(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10435(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10436(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10450(parameter),
                MakeBoolFct("10480", "Droit sur la famille d'édition Comparaison des opérations",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "143")),
                FunctionsFromComputedRightsCalculator.CalculateFunction10491(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10530(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10527(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10488(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10545(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10566(parameter),
                MakeBoolFct("10512", "Droit sur la famille d'édition Plan des îlots", 
                           !FunctionManagerHelper.IsRightTypeNone(functions, "24") && 
                           !FunctionManagerHelper.IsRightTypeNone(functions, "114")),
                MakeBoolFct("10514", "Droit sur la famille d'édition Plan des parcelles cadastrales",
                           !FunctionManagerHelper.IsRightTypeNone(functions, "181") &&
                           !FunctionManagerHelper.IsRightTypeNone(functions, "114")),
                MakeBoolFct("10516", "Droit sur la famille d'édition Plan des analyses de sol",
                    !FunctionManagerHelper.IsRightTypeNone(functions, "6") &&
                    !FunctionManagerHelper.IsRightTypeNone(functions, "114")),
                FunctionsFromComputedRightsCalculator.CalculateFunction10549(parameter),
                FunctionsFromComputedRightsCalculator.CalculateFunction10550(parameter),
                MakeBoolFct("10551", "Droit sur la famille d'édition récolte",
                           !FunctionManagerHelper.IsRightTypeNone(functions, "99") && 
                           !FunctionManagerHelper.IsRightTypeNone(functions, "35")),
                MakeBoolFct("10574", "Droit sur la famille d'édition Canada GAP",
                           !FunctionManagerHelper.IsRightTypeNone(functions, "269"))
            };
        }

        /// <summary>
        /// Teste si les valeurs sont null et lèves une exception si c'est le cas
        /// </summary>
        /// <param name="parameter">L'objet à tester.</param>
        /// <param name="parameterName">Le nom de l'objet</param>
        private static void CheckNullParameter(object parameter, string parameterName)
        {
            // Only null is rejected; an empty list or any other value passes unchanged.
            if (parameter == null)
            {
                // The text comes from the application resource
                // "Common.Message.NullParameterError", formatted with the current culture.
                // String.Format takes the string array as its argument array, so parameterName is
                // the first format argument. The formatted text is the single string given to the
                // ArgumentNullException constructor.
                throw new System.ArgumentNullException(
                    System.String.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        Lanlavik.ApplicationResources.Instance.GetString("Common.Message.NullParameterError"),
                        new string[] { parameterName }));
            }
        }

        internal static FunctionPV MakeBoolFct(string id, string label, bool value)
        {
            // Builds a right that depends on one condition computed by the caller: true gives
            // RightType Action, false gives RightType None, and RightKind is always With. Example:
            // MakeBoolFct("10575", label, true) gives Action; with false the entry still exists,
            // but with None. Only Id, Label, RightType and RightKind are set, the same properties
            // that AddCalculatedRight sets.
            return new FunctionPV
            {
                Id = id,
                Label = label,
                RightType = value ? RightType.Action : RightType.None,
                RightKind = RightKinds.With
            };
        }
    }
}
