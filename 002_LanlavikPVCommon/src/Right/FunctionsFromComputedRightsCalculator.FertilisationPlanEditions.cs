/*
 * Computes application-security functions from the rights the user already holds on other
 * functions, read through FunctionManagerHelper on parameter.Functions. Each method builds a new
 * FunctionPV with a fixed id, a French label and the kind ParameterApplicationSecurity. It starts
 * RightType at None and raises it only when its condition on the source functions holds. Every
 * method except CalculateFunction10255 yields either None or CreateUpdate, so its result works as
 * a yes/no grant. None of the methods keeps state between calls, and several groups test identical
 * conditions, so changing the rule for one member of a group leaves the others on the old rule
 * until they are changed too.
 */
using Lanlavik.PV.Common.Task;
using IT = Lanlavik.PV.Common.Task;
using IR = Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Calculateur de fonctionnalité
    /// </summary>
    internal static partial class FunctionsFromComputedRightsCalculator
    {


        #region Calcul des droits en fonction de la base de données
        /// <summary>
        /// Grants CreateUpdate when function 159 holds any right type other than None. Only the
        /// None test is made, so even the lowest non-None level on 159 gives the full CreateUpdate
        /// result here.
        /// </summary>
        internal static FunctionPV CalculateFunction10258(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // A new FunctionPV is created on every call, so each caller gets its own object and
            // nothing built by an earlier call is reused or changed.
            FunctionPV function = new FunctionPV();
            // Every method in this region tags its result with ParameterApplicationSecurity; only
            // Id, Label and the computed RightType differ between them.
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10258";
            function.Label = "Droit des éditions groupées";

            // None is set before the test so that it is the result whenever the condition fails;
            // the condition can only raise the value, never lower it.
            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "159") /* TenableMenu_RE_EditionsGroupeesEdition */ )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Two-stage rule: the availability of the task identified by
        /// TaskPVRule.PreReferentialSyncId is checked first, and the rights on functions 13 and 119
        /// matter only when that check passes. This is the only method here whose result can be any
        /// right type, because it copies whatever function 119 holds instead of choosing between
        /// None and CreateUpdate.
        /// </summary>
        internal static FunctionPV CalculateFunction10255(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10255";
            function.Label = "Droit de tester la MAJ du RN";

            function.RightType = IR.RightType.None;
            // If GetTaskPVAvailability reports the task as unavailable, control goes to the else
            // branch and the result stays None, whatever rights functions 13 and 119 carry.
            if (FunctionManagerHelper.GetTaskPVAvailability(parameter.Functions, TaskPVRule.PreReferentialSyncId))
            {//L'interface de la tâche de préverification du RN est présente, on va vérifier les droits requis.

                // Worked case: with the task available, function 13 at None and function 119 at
                // CreateUpdate, the else branch copies 119 and the result is CreateUpdate. If
                // function 13 has any level other than None, the result is None no matter what 119
                // holds.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "13"))
                {//Le test de la prévérification des MAJs du RN n'est pas disponible pour l'utilisateur, pas de test
                    function.RightType = IR.RightType.None;
                }
                else
                {//Pas de restriction sur le test de vérification de la mise à jour du RN
                 //On récupère le droit sur MAJ Parcelles (DONNÉES RAPPORTS>PV>...>SYNCHRO)
                    function.RightType = FunctionManagerHelper.GetRightType(parameter.Functions, "119" /*SynchronizationBBS*/);
                }
            }
            else
            {//L'interface de la tâche de préverification du RN est absente, pas de test
                function.RightType = IR.RightType.None;
            }

            return function;
        }

        /// <summary>
        /// Either function 125 or function 223 holding a right other than None is enough for
        /// CreateUpdate, and None on both leaves the result at None. Because || short-circuits, 223
        /// is not consulted once 125 passes.
        /// </summary>
        internal static FunctionPV CalculateFunction10256(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10256";
            function.Label = "Fonctionalité calculée pour la préférence des diagnostics fumure";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125" /* XplaoNmmobilizationNxtProducts */)
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "223" /* XplaoNmwellBalanceNxtProducts */)
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Both functions 4 and 99 must pass IsRightTypeCreation, and one of them alone gives None.
        /// With &amp;&amp;, the check on 99 is skipped when the check on 4 fails. Compare
        /// CalculateFunction10289, which asks for either of the same two functions but also needs
        /// function 140.
        /// </summary>
        internal static FunctionPV CalculateFunction10263(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10263";
            function.Label = "Droit de suppression des exploitations";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4" /* EuC_Operator */ )
                &&
                FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99" /* EuC_Intervention */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Grants CreateUpdate when function 183 or function 238 holds a right other than None.
        /// CalculateFunction10357 tests this same pair among its four alternatives, so any
        /// parameter that passes here also passes there.
        /// </summary>
        internal static FunctionPV CalculateFunction10264(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10264";
            function.Label = "Droit pour les informations spécifiques commune entre l'Espagne et le Portugal";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183" /* XplaoNmmodificationAttributesNxtESPandNxtPRT */ )
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238" /* XplaoMmodificationAttributesExpNxtESPandNxtPRT */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Nested rule: function 140 must hold a right other than None, and then at least one of
        /// functions 4 or 99 must pass IsRightTypeCreation. Example: 140 set, 4 not at creation and
        /// 99 at creation gives CreateUpdate. With 140 at None the inner block is never entered, so
        /// neither creation check is made and the result stays None.
        /// </summary>
        internal static FunctionPV CalculateFunction10289(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10289";
            function.Label = "Droit synchro console";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "140") /* ExportGPS */ )
            {
                // Unlike CalculateFunction10263, these two creation checks are joined with ||, so
                // one of them is enough once the outer test on 140 has passed.
                if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4" /* EuC_Operator */ ) ||
                     FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99" /* EuC_Intervention */ ))
                {
                    function.RightType = IR.RightType.CreateUpdate;
                }
            }


            return function;
        }

        /// <summary>
        /// Widens CalculateFunction10264 with functions 243 and 269. Any one of the four holding a
        /// right other than None yields CreateUpdate. Example: only 269 set and the other three at
        /// None still grants CreateUpdate. The tests run left to right and stop at the first one
        /// that holds.
        /// </summary>
        internal static FunctionPV CalculateFunction10357(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10357";
            function.Label = "Droit pour les informations spécifiques commune entre l'Espagne, le Portugal, l'Italie et le Canada";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "183" /* XplaoNmmodificationAttributesNxtESPandNxtPRT */ )
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238" /* XplaoMmodificationAttributesExpNxtESPandNxtPRT */ )
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243" /* XplaoMmodificationAttributesExpNxtITAandNxtPRT */ )
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "269" /* XgecaNmmodificationAttributesNxtCANandNxtESPandNxtITAandNxtPRT */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Needs both conditions: function 4 must pass IsRightTypeCreation and function 246 must
        /// hold a right other than None. The two checks differ in strength, a creation test on 4
        /// but only a non-None test on 246. If 4 fails, 246 is not checked.
        /// </summary>
        internal static FunctionPV CalcultateFunction10441(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10441";
            function.Label = "Droit sur l’import PAConWeb ";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4" /* EuC_Operator */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "246" /* imImportPAConWeb */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Grants CreateUpdate only when function 252 passes IsRightTypeCreation.
        /// CalculateFunction10437 uses the identical condition, so the rule for both functions sits
        /// on this one source function.
        /// </summary>
        internal static FunctionPV CalcultateFunction10440(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10440";
            function.Label = "Droit sur l’import des OAD Phytos ";

            function.RightType = IR.RightType.None;
            // The parenthesis closing on the next line holds a single condition, so no other
            // function is combined with 252 here.
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "252" /* imNewOAD_Phytos */)
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Same single creation test on function 252 as CalculateFunction10440. Changing the
        /// condition in one method and not the other lets the two results differ.
        /// </summary>
        internal static FunctionPV CalcultateFunction10437(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10437";
            function.Label = "Droit sur l’export des OAD Phytos ";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "252" /* imNewOAD_Phytos */)
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// A single IsRightTypeCreation test on function 181 decides the result; any other outcome
        /// of that call leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10467(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10467";
            function.Label = "Droit sur l'import de Cadastre (DXF)";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "181" /* ImportDXFisCadastreTerm */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Either function 170 or function 171 passing IsRightTypeCreation grants CreateUpdate.
        /// Both failing leaves None, and 171 is not checked once 170 passes.
        /// </summary>
        internal static FunctionPV CalculateFunction10468(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10468";
            function.Label = "Droit sur l'import des objets carto (DXF)";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "170" /* ImportDXF */ )
                ||
                FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "171" /* ImportDXFisObjIlot */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Unlike the methods above, this one calls HasRight with an explicit RightKind,
        /// CreateINSERT on function 24, instead of comparing a right type through IsRightTypeNone
        /// or IsRightTypeCreation. The result is still only None or CreateUpdate.
        /// </summary>
        internal static FunctionPV CalculateFunction10466(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10466";
            function.Label = "Droit sur l'import des ilots DXF";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "24" /* Crop */, Lanlavik.Rights.RightKind.CreateINSERT)) /* ImportDXFisIlotTerm */
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Requires two different right kinds through HasRight, joined by &amp;&amp;: CreateUPDATE
        /// on function 4 and CreateINSERT on function 99. Holding only one of them, or holding the
        /// kinds swapped between the functions, leaves None.
        /// </summary>
        internal static FunctionPV CalculateFunction10503(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10503";
            function.Label = "Droit sur l'import Assolement et intervention";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4" /* Operator */, Lanlavik.Rights.RightKind.CreateUPDATE)
                &&
                FunctionManagerHelper.HasRight(parameter.Functions, "99" /* Intervention */, Lanlavik.Rights.RightKind.CreateINSERT)
                )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Both functions 4 and 99 must report SelectCOUNT through HasRight. The result is still
        /// CreateUpdate even though only SelectCOUNT kinds are checked, because CreateUpdate is the
        /// only granted value these methods use.
        /// </summary>
        internal static FunctionPV CalculateFunction10511(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10511";
            function.Label = "Droit sur l'export Assolement et traçabilité";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4" /* Operator */, Lanlavik.Rights.RightKind.SelectCOUNT)
                &&
                FunctionManagerHelper.HasRight(parameter.Functions, "99" /* Intervention */, Lanlavik.Rights.RightKind.SelectCOUNT)
                )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Uses the same SelectCOUNT test on function 99 as CalculateFunction10511 but without the
        /// one on function 4. Whenever the condition in CalculateFunction10511 holds, this one
        /// holds too.
        /// </summary>
        internal static FunctionPV CalculateFunction10522(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10522";
            function.Label = "Droit sur l'export Intervention";

            function.RightType = IR.RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99" /* Intervention */, Lanlavik.Rights.RightKind.SelectCOUNT)
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        
        /// <summary>
        /// Tests functions 238 and 243. Compared with CalculateFunction10264 it drops 183 and adds
        /// 243, so the two can differ. A parameter with only 183 set is granted by
        /// CalculateFunction10264 and CalculateFunction10357 but gets None here.
        /// </summary>
        internal static FunctionPV CalculateFunction10358(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10358";
            function.Label = "Droit pour les informations spécifiques commune entre le Portugal et l'Italie";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "238" /* XplaoMmodificationAttributesExpNxtESPandNxtPRT */ )
                ||
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "243" /* XplaoMmodificationAttributesExpNxtITAandNxtPRT */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// A single non-None test on function 166 decides this edition right.
        /// </summary>
        internal static FunctionPV CalculateFunction10005(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10005";
            function.Label = "Droit sur l'édition Information licence et volumétrie";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "166" /* PrintLicenseInfoVolumeRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// CalculateFunction10004, CalculateFunction10003, CalculateFunction10001 and
        /// CalculateFunction10002 share one condition on function 143. Any non-None right on 143
        /// grants all four together, and None on 143 denies all four.
        /// </summary>
        internal static FunctionPV CalculateFunction10004(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10004";
            function.Label = "Droit sur l'édition Tableau des parcelles";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143" /* PrintPLOTSChartingRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 143 as CalculateFunction10004.
        /// </summary>
        internal static FunctionPV CalculateFunction10003(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10003";
            function.Label = "Droit sur l'édition Fiche par parcelle";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143" /* PrintPLOTSChartingRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 143 as CalculateFunction10004.
        /// </summary>
        internal static FunctionPV CalculateFunction10001(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10001";
            function.Label = "Droit sur l'édition Fiche par culture";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143" /* PrintPLOTSChartingRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 143 as CalculateFunction10004.
        /// </summary>
        internal static FunctionPV CalculateFunction10002(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10002";
            function.Label = "Droit sur l'édition Tableau des cultures";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143" /* PrintPLOTSChartingRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// The fertilisation plan editions CalculateFunction10011, 10008, 10009, 10010, 10012,
        /// 10007, 10013 and 10014 all require both functions 130 and 178 to hold a right other than
        /// None. Example: 130 set and 178 at None gives None for each of them. With &amp;&amp;, 178
        /// is not checked when 130 is at None.
        /// </summary>
        internal static FunctionPV CalculateFunction10011(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10011";
            function.Label = "Droit sur l'édition Apports prévisionnels N du PPF";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10008(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10008";
            function.Label = "Droit sur l'édition PPF détaillé NPK Portrait";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10009(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10009";
            function.Label = "Droit sur l'édition Page de titre - Plan de fumure prévisionnel";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10010(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10010";
            function.Label = "Droit sur l'édition Calcul de la dose prévisionnelle d'azote";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10012(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10012";
            function.Label = "Droit sur l'édition Apports prévisionnels NPK du PPF";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10007(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10007";
            function.Label = "Droit sur l'édition  PPF détaillé N Portrait";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10013(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10013";
            function.Label = "Droit sur l'édition Apports prévisionnels NPKCaMgS du PPF";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Adds a third required function, 241, to the 130 and 178 pair, and all three must be
        /// other than None. Example: 130 and 178 set but 241 at None gives None here, while the
        /// other plan editions above grant CreateUpdate for the same parameter.
        /// </summary>
        internal static FunctionPV CalculateFunction10326(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10326";
            function.Label = "Droit sur l'édition Apports organiques d'avant hiver du plan de fumure";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241" /* ShowXplaoPrintE4OrdreWinterWithFertilizing */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same 130-and-178 condition as CalculateFunction10011.
        /// </summary>
        internal static FunctionPV CalculateFunction10014(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10014";
            function.Label = "Droit sur l'édition  Balance globale azotée prévisionnelle";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178" /* ShowPlotColumnPrintFertilisationPlansRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Pairs function 130 with 186 instead of 178. CalculateFunction10426,
        /// CalculateFunction10509 and CalculateFunction10510 use the same pair, so a right on 178
        /// without one on 186 grants the plan editions above but none of these fertiliser
        /// summaries.
        /// </summary>
        internal static FunctionPV CalculateFunction10015(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10015";
            function.Label = "Droit sur l'édition Récapitulatif des fertilisants du plan de fumure";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186" /* PrintMineralFertiliserRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Same 130-and-186 condition as CalculateFunction10015.
        /// </summary>
        internal static FunctionPV CalculateFunction10426(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10426";
            function.Label = "Droit sur l'édition Récapitulatif des fertilisants du réalisé";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */)
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186" /* PrintMineralFertiliserRe */)
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Same 130-and-186 condition as CalculateFunction10015.
        /// </summary>
        internal static FunctionPV CalculateFunction10509(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10509";
            function.Label = "Droit sur l'édition Récapitulatif des fertilisants du plan de fumure par culture";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186" /* PrintMineralFertiliserRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Same 130-and-186 condition as CalculateFunction10015.
        /// </summary>
        internal static FunctionPV CalculateFunction10510(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10510";
            function.Label = "Droit sur l'édition Récapitulatif des fertilisants du réalisé par culture";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130" /* PrintFertilisationPlansRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186" /* PrintMineralFertiliserRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Requires both function 116 and function 186 to hold a right other than None. Because 186
        /// also gates the fertiliser summaries from CalculateFunction10015 on, setting 186 to None
        /// denies this edition together with those four.
        /// </summary>
        internal static FunctionPV CalculateFunction10006(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10006";
            function.Label = "Droit sur l'édition Effectif des animaux";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "116" /* PrintLiveStockRe */ )
                &&
                !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186" /* PrintMineralFertiliserRe */ )
               )
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// A non-None right on function 150 grants this edition. CalculateFunction10018 tests the
        /// same function, so both stock editions move together.
        /// </summary>
        internal static FunctionPV CalculateFunction10017(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10017";
            function.Label = "Droit sur l'édition Etat des stocks détaillé";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150" /* PrintDetailedStockStatusRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 150 as CalculateFunction10017.
        /// </summary>
        internal static FunctionPV CalculateFunction10018(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10018";
            function.Label = "Droit sur l'édition Etat des stocks synthétique";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150" /* PrintDetailedStockStatusRe */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// CalculateFunction10030, CalculateFunction10033, CalculateFunction10034,
        /// CalculateFunction10031 and CalculateFunction10526 all grant CreateUpdate on any non-None
        /// right on function 99. This is weaker than the IsRightTypeCreation test on 99 used by
        /// CalculateFunction10263 and CalculateFunction10289.
        /// </summary>
        internal static FunctionPV CalculateFunction10030(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10030";
            function.Label = "Droit sur l'édition Itinéraire technique";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99" /* EuC_Intervention */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 99 as CalculateFunction10030.
        /// </summary>
        internal static FunctionPV CalculateFunction10033(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10033";
            function.Label = "Droit sur l'édition Interventions par parcelle";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99" /* EuC_Intervention */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 99 as CalculateFunction10030.
        /// </summary>
        internal static FunctionPV CalculateFunction10034(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10034";
            function.Label = "Droit sur l'édition Interventions par Date";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99" /* EuC_Intervention */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        
        /// <summary>
        /// Same non-None test on function 99 as CalculateFunction10030.
        /// </summary>
        internal static FunctionPV CalculateFunction10031(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10031";
            function.Label = "Droit sur l'édition Bilan par exploitation";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99" /* EuC_Intervention */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }

        /// <summary>
        /// Same non-None test on function 99 as CalculateFunction10030. It is the last method in
        /// this region and follows the same default-None, raise-on-condition pattern as the others.
        /// </summary>
        internal static FunctionPV CalculateFunction10526(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV();
            function.RightKind = RightKinds.ParameterApplicationSecurity;
            function.Id = "10526";
            function.Label = "Droit sur l'édition Bilan des consommations synthétique";

            function.RightType = IR.RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99" /* EuC_Intervention */ ))
            { function.RightType = IR.RightType.CreateUpdate; }

            return function;
        }
        #endregion
    }
}
