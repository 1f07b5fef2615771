using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Méthode du calcul des droits connus à *base d'autres droits accordés
    /// </summary>
    internal static partial class FunctionsFromComputedRightsCalculator
    {
        #region FunctionsFromComputedRightsCalculator

        /// <summary>
        /// Le méthode de calcul pour droit 10021
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV  CalculateFunction10021(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            // Every method in this class sets RightKind to Write, whatever the outcome of the
            // checks, so the kind alone does not show whether access was granted. Callers have to
            // read RightType to know that.
            functionPv.RightKind =  RightKinds.Write;
            // The Id is a string and must match the code of the right being computed, because it
            // is the only link between the returned FunctionPV and that right.
            functionPv.Id =  "10021";
            functionPv.Label =  "Droit sur l'édition Parcelles cadastrales par propriétaire";
            // None is the default. The right stays None unless every nested condition below
            // passes, and Specific is the only other value this method can return.
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "181"))
            {
                // Both tests must pass: "181" must not be None, and at least one of "22" or "23"
                // must not be None. For example, holding "181" and "23" but not "22" grants the
                // right, while holding only "22" and "23" grants nothing. Merging these two levels
                // into one condition must keep the OR grouped inside the AND.
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "22") || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "23"))
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            // The result is a new object on each call, built fresh every time, so one call never
            // changes the result of another.
            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10022
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV  CalculateFunction10022(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind =  RightKinds.Write;
            functionPv.Id =  "10022";
            functionPv.Label =  "Droit sur l'édition Stock d'effluents";
            functionPv.RightType = RightType.None;
            // The grouping is the reverse of 10021: the OR of "41" and "42" is tested first, then
            // "186" is required. Holding "41" alone, or "186" alone, leaves the right at None.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "41") || !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "42"))
            {
                if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10137 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10137(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10137";
            functionPv.Label = "Droit sur l'édition Données environnementales des parcelles";
            functionPv.RightType = RightType.None;
            // HasRight with RightKind.Write is a stricter test than the negated IsRightTypeNone
            // used on "178". Right "4" must be held with write, while "178" only has to be other
            // than None. Swapping one style for the other changes who gets the edition.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10138 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10138(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10138";
            functionPv.Label = "Droit sur l'édition Identification des parcelles de l’exploitation";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10209 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10209(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10209";
            functionPv.Label = "Droit sur l'edition Vignobles avec AOP Castilla y Leon";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10215 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10215(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10215";
            functionPv.Label = "Droit sur l'edition Identification des parcelles de l’exploitation Navarre";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10202 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10202(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10202";
            functionPv.Label = "Droit sur l'edition Identification des parcelles zone specifique Aragon";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10203 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10203(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10203";
            functionPv.Label = "Droit sur l'edition Identification des parcelles Aragon";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10211 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10211(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10211";
            functionPv.Label = "Droit sur l'edition  Main-d’œuvre, Matériels, et Tiers qui travaillent sur l’exploitation Catalogne";
            functionPv.RightType = RightType.None;
            // This edition uses the same parcel gate as 10137, write on "4" and "178" other than
            // None. It does not use the "99" and "44" register gate, even though it is a Catalogne
            // edition.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10204 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10204(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10204";
            functionPv.Label = "Droit sur l'edition Registre phyto des parcelles Aragon";
            functionPv.RightType = RightType.None;
            // This gate has three parts, all required: write on "99", write on "44", and "178"
            // other than None. The && operator stops at the first false part, so the later checks
            // are skipped once one fails. The same three-part gate is repeated in the Aragon,
            // Catalogne and Navarre register editions below, so a change to one usually has to be
            // made in each.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10205 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10205(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10205";
            functionPv.Label = "Droit sur l'edition Registre de traitement des semences Aragon";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10206 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10206(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10206";
            functionPv.Label = "Droit sur l'edition Registre de traitement des récoltes,  locaux de stockage et  moyens de transport Aragon";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10207 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10207(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10207";
            functionPv.Label = "Droit sur l'édition Registre analyse produits phyto Aragon";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10213 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10213(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10213";
            functionPv.Label = "Droit sur l'édition Registre phyto des parcelles Catalogne";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10216 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10216(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10216";
            functionPv.Label = "Droit sur l'édition Registre phyto des parcelles Navarre";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10217 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10217(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10217";
            functionPv.Label = "Droit sur l'édition Registre de traitement des semences Navarre";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10218 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10218(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10218";
            functionPv.Label = "Droit sur l'édition Registre des récoltes commercialisées Navarre";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10208 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10208(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10208";
            functionPv.Label = "Droit sur l'édition Registre des récoltes commercialisées Aragon";
            functionPv.RightType = RightType.None;
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "44", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10057 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10057(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10057";
            functionPv.Label = "Droit sur l'édition Ordre de travail";
            functionPv.RightType = RightType.None;
            // Write on "99" is required, and "186" only has to be other than None. Right "178",
            // which most editions in this file check, plays no part here.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10210 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10210(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10210";
            functionPv.Label = "Droit su l'édition Identification exploitation Catalogne";
            functionPv.RightType = RightType.None;
            // The only condition is that "178" is other than None. No other function is looked at.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10212 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10212(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10212";
            functionPv.Label = "Droit sur l'édition Identification des parcelles de l’exploitation Catalogne";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10214 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10214(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10214";
            functionPv.Label = "Droit sur l'édition Identification exploitation Navarre";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10201 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10201(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10201";
            functionPv.Label = "Droit sur l'édition Information general explotation Aragon";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10259 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10259(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10259";
            functionPv.Label = "Droit sur l'édition Information générale sur l'exploitation";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10260 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10260(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10260";
            functionPv.Label = "Droit sur l'éditions Main-d’œuvre, Matériels, et Tiers qui travaillent sur l’exploitation";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10220 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10220(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10220";
            functionPv.Label = "Droit sur l'édition Substance active par parcelle";
            functionPv.RightType = RightType.None;
            // Write is required on "99" and on "215". Right "186" only has to be other than None.
            // All three must hold.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "215", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10268 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10268(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10268";
            functionPv.Label = "Droit sur l'édition Fiche de travail";
            functionPv.RightType = RightType.None;
            // Right "99" only has to be other than None. Holding it without write is enough.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }
        
        /// <summary>
        /// Le méthode de calcul pour droit 10266 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10266(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10266";
            functionPv.Label = "Droit sur l'édition NVZ Field record sheet";
            functionPv.RightType = RightType.None;
            // Both "99" and "239" only have to be other than None. No write test is made.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "239"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10293 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10293(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10293";
            functionPv.Label = "Droit sur l'édition Lista parcelle 2";
            functionPv.RightType = RightType.None;
            // Same gate as 10137: write on "4" and "178" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10294
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10294(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10294";
            functionPv.Label = "Droit sur l'édition Utilizzo parcelle catastali esportabile";
            functionPv.RightType = RightType.None;
            // This edition checks "186" where its neighbours check "178". Replacing one code with
            // the other grants the edition to a different set of users.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10295
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10295(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10295";
            functionPv.Label = "Droit sur l'édition Utilizzo parcelle catastali";
            functionPv.RightType = RightType.None;
            // Write on "4" is the only condition. No "178" or "186" check is made, unlike 10294.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10296 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10296(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10296";
            functionPv.Label = "Droit sur l'édition Registro dei raccolti";
            functionPv.RightType = RightType.None;
            // Right "99" only has to be other than None. Holding it without write is enough.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10297 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10297(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10297";
            functionPv.Label = "Droit sur l'édition Registro fitosanitario Ita";
            functionPv.RightType = RightType.None;
            // Unlike the Aragon, Catalogne and Navarre registers, which require write on "99" and
            // "44", this edition only needs "99" and "44" to be other than None. A right on these
            // functions that is not write is enough here.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10298 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10298(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10298";
            functionPv.Label = "Droit sur l'édition Registro di campagna";
            functionPv.RightType = RightType.None;
            // Right "99" and right "178" both only have to be other than None.
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10299 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10299(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10299";
            functionPv.Label = "Droit sur l'édition Registro di concimazione";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10300 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10300(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10300";
            functionPv.Label = "Droit sur l'édition Registro interventi";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10360 
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10360(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10360";
            functionPv.Label = "Droit sur l'édition Page de titre - Cahier de campagne (it-IT)";
            functionPv.RightType = RightType.None;
            if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10313
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10313(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10313";
            functionPv.Label = "Droit sur l'édition Rendement objectif moyen par culture";
            functionPv.RightType = RightType.None;
            // Same gate as 10057: write on "99" and "186" other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10316
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10316(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10316";
            functionPv.Label = "Droit sur l'édition Liste des parcelles (sans carto)";
            functionPv.RightType = RightType.None;
            // The second test is negated on purpose: this edition needs right "114" to be of type
            // None, while 10317 below needs write on "114". A user with write on "4" and write on
            // "114" gets 10317 but not 10316. A user whose "114" right is neither None nor write
            // gets neither, so the two are not exact complements.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "114"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10317
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10317(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10317";
            functionPv.Label = "Droit\u00A0sur\u00A0l'édition\u00A0Liste\u00A0et plan des\u00A0parcelles";
            functionPv.RightType = RightType.None;
            // This is the counterpart of 10316. Both need write on "4", but here "114" must also
            // be held with write, not just be other than None. Changing either test without the
            // other changes which of the two parcel-list editions a user gets.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Write) && FunctionManagerHelper.HasRight(parameter.Functions, "114", RightKind.Write))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        /// <summary>
        /// Le méthode de calcul pour droit 10321
        /// </summary>
        /// <param name="parameter"> Les parametres de calcul: OrganizationId, ApplicationId, UserId, Functions</param>
        /// <returns> FunctionPV </returns>
        internal static FunctionPV CalculateFunction10321(FunctionsFromComputedRightsCalculatorParameter parameter)
        {
            FunctionPV functionPv = new FunctionPV();
            functionPv.RightKind = RightKinds.Write;
            functionPv.Id = "10321";
            functionPv.Label = "Droit\u00A0sur\u00A0l'édition\u00A0Apports réalisés N";
            functionPv.RightType = RightType.None;
            // Write on "99" is required. Both "178" and "125" only have to be other than None.
            if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Write) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125"))
            {
                {
                    functionPv.RightType = RightType.Specific;
                }
            }

            return functionPv;
        }

        #endregion
    }
}
