/*
 * Computes, from rights that have already been worked out, whether each import, export and report
 * family is granted, returning one FunctionPV per feature. Each result has RightKind set to
 * RightKinds.Function, an Id equal to the number in the method name, and a RightType of either
 * AllowAll or DenyAll. Every method except CalculateFunction10158 passes parameter.Functions and a
 * string function id to FunctionManagerHelper's HasRight, IsRightTypeNone or IsRightTypeCreation
 * checks, and combines the answers with && and ||. The methods shown do not call one another and
 * use no fields, so they can be called in any order, and each call builds a new object. Methods
 * that set DenyAll in the initializer switch to AllowAll only when their condition holds. The
 * report-family methods that leave RightType out of the initializer assign it on both branches
 * instead.
 */
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        #region Calculate functions

        /// <summary>
        /// Grants only when two levels of checks pass: function "20" must pass HasRight at
        /// RightKind.Management, and then "127" or "19" must be of a type other than None. Example:
        /// management on "20" with "127" None but "19" not None yields AllowAll. If "20" fails, the
        /// method returns DenyAll without looking at "127" or "19".
        /// </summary>
        internal static FunctionPV CalculateFunction10142(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // DenyAll is set up front, so any path that fails a check returns a denial without
            // needing an else branch.
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10142",
                Label = "Droit sur l'import d'exploitation (TXT)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import d'exploitation Agreste
            if (FunctionManagerHelper.HasRight(parameter.Functions, "20", RightKind.Management))
            {
                // This test is reached only after the management check succeeds. Because ||
                // short-circuits, "19" is consulted only when "127" is of right type None.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "127") || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "19"))
                {
                    // No else branch is needed: if both "127" and "19" are None, the DenyAll from
                    // the initializer is kept.
                    function.RightType = RightType.AllowAll;
                }
            }
            return function;
        }

        /// <summary>
        /// Decided by a single check, HasRight on function "21" at RightKind.Management. Any other
        /// outcome of that call leaves the DenyAll set in the initializer.
        /// </summary>
        internal static FunctionPV CalculateFunction10143(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10143",
                Label = "Droit sur l'import des Mains-d'œuvre (TXT)",
                RightType = RightType.DenyAll
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "21", RightKind.Management))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Depends solely on IsRightTypeCreation for function "4". CalculateFunction10146 computes
        /// the identical test separately, so changing the rule here does not change that method.
        /// </summary>
        internal static FunctionPV CalculateFunction10145(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10145",
                Label = "Droit sur l'import générique (SHP)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import générique
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Uses the same IsRightTypeCreation check on function "4" as CalculateFunction10145, but
        /// the two results are built independently and only agree because the conditions are
        /// written the same.
        /// </summary>
        internal static FunctionPV CalculateFunction10146(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10146",
                Label = "Droit sur l'import de plan uniquement (SHP)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import de plans
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Grants whenever function "13" has any right type other than None, not just creation.
        /// CalculateFunction10169 applies exactly this test to produce a separate Id.
        /// </summary>
        internal static FunctionPV CalculateFunction10148(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10148",
                Label = "Droit sur l'import de Phyto pour RN français (ZIP)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import de phyto : pour le RN français
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "13"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Any right type on function "138" other than None allows this export. No other function
        /// is consulted, so the result depends on "138" alone.
        /// </summary>
        internal static FunctionPV CalculateFunction10151(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10151",
                Label = "Droit sur l'export XML (ilots + Parcelles)",
                RightType = RightType.DenyAll
            };

            // Droit de l'export des iloats et des parcelles
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "138"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Either creation right is enough to grant this import.
        /// </summary>
        internal static FunctionPV CalculateFunction10152(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10152",
                Label = "Droit sur l'import des objets carto (SHP)",
                RightType = RightType.DenyAll
            };

            // Creation on "170" grants immediately; "171" is evaluated only when "170" is not of
            // creation type. If both fail, DenyAll is kept.
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "170") || FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "171"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// All three conditions must hold: creation type on "6", and neither "46" nor "241" of type
        /// None. Example: creation on "6" and "46" set, but "241" None, gives DenyAll.
        /// CalculateFunction10167 repeats this condition word for word.
        /// </summary>
        internal static FunctionPV CalculateFunction10153(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10153",
                Label = "Droit sur l'import d'Analyse de sol AGRO-Système (TXT)",
                RightType = RightType.DenyAll
            };

            // Droit sur l'import d'analyse de sol
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "6") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "46")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Grants on creation type for function "181". CalculateFunction10157 uses the same check,
        /// and CalculateFunction10315 combines it with creation on "4".
        /// </summary>
        internal static FunctionPV CalculateFunction10154(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10154",
                Label = "Droit sur l'import de Cadastre (CSV)",
                RightType = RightType.DenyAll
            };

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "181"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Same single creation check on "181" as CalculateFunction10154; the two Ids are granted
        /// or denied by the same condition.
        /// </summary>
        internal static FunctionPV CalculateFunction10157(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10157",
                Label = "Droit sur l'import de Cadastre (SHP)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import du cadastre shapefile
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "181"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Export is allowed when function "212" is not of type None. CalculateFunction10261 relies
        /// on the same test.
        /// </summary>
        internal static FunctionPV CalculateFunction10159(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10159",
                Label = "Droit sur l'export de Airinov (ZIP)",
                RightType = RightType.DenyAll
            };

            // Droit d'export Airinov
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "212"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Adds a second requirement, that function "241" is not of type None, to the creation
        /// check on "4" used by CalculateFunction10145. With &amp;&amp;, the "241" lookup is
        /// skipped when "4" is not of creation type.
        /// </summary>
        internal static FunctionPV CalculateFunction10160(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10160",
                Label = "Droit sur l'import de Parcelle Telepac (SHP)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import de parcelles Telepac
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Same three-part condition as CalculateFunction10153, evaluated left to right with
        /// short-circuit. A failing creation check on "6" therefore ends the evaluation before "46"
        /// or "241" are read.
        /// </summary>
        internal static FunctionPV CalculateFunction10167(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10167",
                Label = "Droit sur l'import d'Analyse de sol GALYS (TXT)",
                RightType = RightType.DenyAll
            };

            // Droit sur l'import d'analyse de sol
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "6") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "46")
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Requires "1" to be of a type other than None and a management-level HasRight on "17".
        /// Example: if "1" is None, DenyAll is returned without the "17" lookup.
        /// </summary>
        internal static FunctionPV CalculateFunction10168(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10168",
                Label = "Droit sur l'import de Portefeuille (TXT)",
                RightType = RightType.DenyAll
            };

            // Droit sur l'import de portefeuille txt
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "1") && FunctionManagerHelper.HasRight(parameter.Functions, "17", RightKind.Management))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Identical condition to CalculateFunction10148: function "13" must not be of type None.
        /// </summary>
        internal static FunctionPV CalculateFunction10169(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10169",
                Label = "Droit sur l'import de Phyto pour RN International",
                RightType = RightType.DenyAll
            };

            // Droit de l'import de phyto : pour le RN international
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "13"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Grants when HasRight on function "4" succeeds at RightKind.ReadOnly. By contrast, the
        /// imports above that involve "4" use IsRightTypeCreation instead.
        /// </summary>
        internal static FunctionPV CalculateFunction10182(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10182",
                Label = "Droit sur l'export Specifique (SHP)",
                RightType = RightType.DenyAll
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Creation type on function "108" alone decides this import; no other function is checked.
        /// </summary>
        internal static FunctionPV CalculateFunction10257(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10257",
                Label = "Droit sur l'import de Rasters (ECW, TIFF, JPEG2000)",
                RightType = RightType.DenyAll
            };

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "108"))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Same test as CalculateFunction10159: the export is allowed when "212" is of any type
        /// other than None.
        /// </summary>
        internal static FunctionPV CalculateFunction10261(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10261",
                Label = "Droit sur l'export de Farmstar",
                RightType = RightType.DenyAll
            };

            // Droit de l'export Farmstar
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "212"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Takes no parameter and starts at AllowAll, so this right is granted whatever the
        /// computed rights are. It is the only method here whose result cannot be DenyAll, and it
        /// is the only one callers invoke without an argument.
        /// </summary>
        internal static FunctionPV CalculateFunction10158()
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10158",
                Label = "Droit sur l'imports des Fertilisants",
                RightType = RightType.AllowAll
            };
            return function;
        }
        #endregion

        #region Import Pays

        /// <summary>
        /// Both conditions must hold: function "239" not of type None, and creation type on "4".
        /// CalculateFunction10329 has the same shape with "237" in place of "239".
        /// </summary>
        internal static FunctionPV CalculateFunction10310(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10310",
                Label = "Droit sur l'import SHP des Islets (GB)",
                RightType = RightType.DenyAll
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "239") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Needs creation type on both "4" and "181", which joins the conditions of
        /// CalculateFunction10145 and CalculateFunction10154. Creation on only one of the two
        /// yields DenyAll.
        /// </summary>
        internal static FunctionPV CalculateFunction10315(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10315",
                Label = "Droit sur l'import des parcelles culturales et du cadastre (Espagne)",
                RightType = RightType.DenyAll
            };

            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "181"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// Extends the CalculateFunction10160 condition (creation on "4", "241" not None) with a
        /// management-level HasRight on "24". All three must pass, and they are checked in that
        /// order.
        /// </summary>
        internal static FunctionPV CalculateFunction10328(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10328",
                Label = "Droit sur l'import d'Ilots + Parcelles (XML)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import d'ilots parcelles (Umbraco)
            if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241")
                && FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.Management))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Requires "237" to be of a type other than None and creation type on "4". If "237" is
        /// None, the creation check is never made.
        /// </summary>
        internal static FunctionPV CalculateFunction10329(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10329",
                Label = "Droit sur l'import SHP APIA des parcelles (RO)",
                RightType = RightType.DenyAll
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "237") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }

        /// <summary>
        /// A management-level HasRight on "150" grants this import. CalculateFunction10286 checks
        /// the same function at RightKind.ReadOnly.
        /// </summary>
        internal static FunctionPV CalculateFunction10344(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10344",
                Label = "Droit sur l'import Facture d'appro (CSV)",
                RightType = RightType.DenyAll
            };

            // Droit de l'import de facture d'appro 
            if (FunctionManagerHelper.HasRight(parameter.Functions, "150", RightKind.Management))
            {
                function.RightType = RightType.AllowAll;
            }

            return function;
        }

        /// <summary>
        /// Requires "239" not of type None, as CalculateFunction10310 does, but pairs it with
        /// creation type on "99" instead of on "4".
        /// </summary>
        internal static FunctionPV CalculateFunction10356(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10356",
                Label = "Droit sur l'import Intervention Gatekeeper (XML)",
                RightType = RightType.DenyAll
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "239") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99"))
            {
                function.RightType = RightType.AllowAll;
            }
            return function;
        }
    #endregion

        #region MTF

        /// <summary>
        /// Unlike the import methods, the initializer leaves RightType unset and the if/else
        /// assigns it on both branches, so every call ends with AllowAll or DenyAll. The condition
        /// is the same read-only check on "4" as CalculateFunction10182.
        /// </summary>
        internal static FunctionPV CalculateFunction10269(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            // RightType is not set here, so both branches below are needed. Removing either would
            // return the type's default value on that path.
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10269",
                Label = "Droit sur la famille d'édition Liste des parcelles"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Uses two nested levels. A read-only HasRight on "41" or on "42" opens the inner test,
        /// which then requires "186" not to be None. If neither "41" nor "42" passes, no branch
        /// runs and the initializer's DenyAll is returned.
        /// </summary>
        internal static FunctionPV CalculateFunction10270(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10270",
                Label = "Droit sur la famille d'édition Stock d'effluent",
                RightType = RightType.DenyAll
            };

            // || short-circuits, so "42" is checked only when "41" fails the read-only test.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "41", RightKind.ReadOnly) || FunctionManagerHelper.HasRight(parameter.Functions, "42", RightKind.ReadOnly))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    function.RightType = RightType.AllowAll;
                }
                else
                {
                    function.RightType = RightType.DenyAll;
                }
            }

            return function;
        }

        /// <summary>
        /// Needs read-only on "116" and "186" not of type None. Example: "116" passes but "186" is
        /// None, so the else branch sets DenyAll.
        /// </summary>
        internal static FunctionPV CalculateFunction10271(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10271",
                Label = "Droit sur la famille d'édition Effectif d'animaux"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "116", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Needs read-only on "130" plus "178" not of type None. CalculateFunction10284 also reads
        /// "130" at read-only but pairs it with "186".
        /// </summary>
        internal static FunctionPV CalculateFunction10272(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10272",
                Label = "Droit sur la famille d'édition Balance globale"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Three checks joined by &amp;&amp;: read-only on "99", "120" not None, and "186" not
        /// None. If any one fails, evaluation stops and the else branch sets DenyAll.
        /// </summary>
        internal static FunctionPV CalculateFunction10273(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10273",
                Label = "Droit sur la famille d'édition Indicateurs environnementaux"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "120") 
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Pairs read-only on "99" with "178" not of type None. CalculateFunction10277, 10530 and
        /// 10278 pair the same "99" check with "186" instead.
        /// </summary>
        internal static FunctionPV CalculateFunction10274(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10274",
                Label = "Droit sur la famille d'édition Cahier de fertilisation"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Read-only on "99" and "186" not of type None. CalculateFunction10530 and
        /// CalculateFunction10278 evaluate the identical condition for their own Ids.
        /// </summary>
        internal static FunctionPV CalculateFunction10277(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10277",
                Label = "Droit sur la famille d'édition Fiche de chantier"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Its Id lies outside the 10269 to 10286 numbering of the other methods here, yet its
        /// condition is the same as CalculateFunction10277's.
        /// </summary>
        internal static FunctionPV CalculateFunction10530(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10530",
                Label = "Droit sur la famille d'édition Fiche de travail"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Same read-only "99" and non-None "186" test as CalculateFunction10277. A rights set with
        /// "186" None therefore denies all three of these report families together.
        /// </summary>
        internal static FunctionPV CalculateFunction10278(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10278",
                Label = "Droit sur la famille d'édition IFT"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Makes only the read-only check on "99", with no None test. It therefore grants in cases
        /// where CalculateFunction10277 denies because "186" is None. CalculateFunction10279 and
        /// 10280 use this same single check.
        /// </summary>
        internal static FunctionPV CalculateFunction10275(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10275",
                Label = "Droit sur la famille d'édition Bilan des consommations"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Same single read-only check on "99" as CalculateFunction10275.
        /// </summary>
        internal static FunctionPV CalculateFunction10279(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10279",
                Label = "Droit sur la famille d'édition Intervention"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Same single read-only check on "99" as CalculateFunction10275 and
        /// CalculateFunction10279.
        /// </summary>
        internal static FunctionPV CalculateFunction10280(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10280",
                Label = "Droit sur la famille d'édition Itinéraire technique"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Uses a read-only HasRight on "181". The imports in CalculateFunction10154 and 10157
        /// instead require creation type on that same function.
        /// </summary>
        internal static FunctionPV CalculateFunction10276(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10276",
                Label = "Droit sur la famille d'édition Bilan Cadastre"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "181", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Decided only by function "166" not being of type None; no HasRight check is involved.
        /// </summary>
        internal static FunctionPV CalculateFunction10281(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10281",
                Label = "Droit sur la famille d'édition Information licence et volumétrie"
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "166"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Same shape as CalculateFunction10281, but decided by function "143" not being of type
        /// None.
        /// </summary>
        internal static FunctionPV CalculateFunction10282(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10282",
                Label = "Droit sur la famille d'édition Marge"
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Both "54" and "114" must be of a type other than None. If "54" is None, the "114" lookup
        /// is skipped and the else branch sets DenyAll.
        /// </summary>
        internal static FunctionPV CalculateFunction10283(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10283",
                Label = "Droit sur la famille d'édition Plan des parcelles"
            };

            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "54") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "114"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Read-only on "130" and "186" not of type None. It shares the "130" check with
        /// CalculateFunction10272, which pairs it with "178".
        /// </summary>
        internal static FunctionPV CalculateFunction10284(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10284",
                Label = "Droit sur la famille d'édition Récapitulatif des fertilisants"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "130", RightKind.ReadOnly) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }

            return function;
        }

        /// <summary>
        /// Needs read-only on both "99" and "44", plus "178" not of type None. Example: read-only
        /// on "99" and "44" with "178" None gives DenyAll.
        /// </summary>
        internal static FunctionPV CalculateFunction10285(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10285",
                Label = "Droit sur la famille d'édition Registre phytosanitaire"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.ReadOnly)
                && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.ReadOnly) 
                && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }
            return function;
        }

        /// <summary>
        /// A read-only HasRight on "150" grants this family. The import in CalculateFunction10344
        /// tests the same function at RightKind.Management.
        /// </summary>
        internal static FunctionPV CalculateFunction10286(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV function = new FunctionPV
            {
                RightKind = RightKinds.Function,
                Id = "10286",
                Label = "Droit sur la famille Stock appros"
            };

            if (FunctionManagerHelper.HasRight(parameter.Functions, "150", RightKind.ReadOnly))
            {
                function.RightType = RightType.AllowAll;
            }
            else
            {
                function.RightType = RightType.DenyAll;
            }
            return function;
        }

        #endregion
    }
}
