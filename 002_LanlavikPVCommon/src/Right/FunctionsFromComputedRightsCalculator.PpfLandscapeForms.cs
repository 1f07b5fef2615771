/*
 * Derives edition-kind function rights from the rights already present in parameter.Functions.
 * Each static method builds a new FunctionPV with a fixed Id and Label and with RightKind set to
 * RightKinds.Edition. It then sets RightType to Creation when its condition on other function ids
 * holds, and to None otherwise. The conditions combine three FunctionManagerHelper calls: HasRight
 * at a given RightKind level, IsRightTypeNone (usually negated) and IsRightTypeCreation. The
 * methods read only parameter.Functions, share no state and never call one another, so each result
 * depends solely on that collection.
 */
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
	internal static partial class FunctionsFromComputedRightsCalculator
	{
		/// <summary>
		/// Creation only when HasRight reports an Edition-level right on function 143. Otherwise
		/// the None set in the initializer is returned unchanged.
		/// </summary>
		internal static FunctionPV CalculateFunction10460(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10460",
				Label = "Droit sur l'édition Fiche par variété",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "143", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Forms a pair with 10470. This one is Creation when 276 is not None but 143 is None.
		/// Example: with 276 non-None and 143 None, this returns Creation and 10470 returns None.
		/// If both ids are non-None, both methods return None.
		/// </summary>
		internal static FunctionPV CalculateFunction10469(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10469",
				Label = "Fonctionalité calculée pour la visibilité du libellé sur le bouton stock produits récoltés (droit !143 & 276)",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "276") && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Mirror of 10469 with the two ids swapped: Creation when 143 is not None and 276 is None.
		/// The two conditions contradict each other on 276, so at most one of the pair is Creation
		/// for the same Functions.
		/// </summary>
		internal static FunctionPV CalculateFunction10470(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10470",
				Label = "Fonctionalité calculée pour la visibilité du libellé sur le bouton stock produits récoltés (droit 143 & !276)",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "276") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// The initializer leaves RightType out, so both branches assign it explicitly. Creation
		/// requires IsRightTypeCreation to succeed for both 139 and 1. If either call returns false
		/// the result is None.
		/// </summary>
		internal static FunctionPV CalculateFunction10471(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10471",
				Label = "Fonctionalité calculée pour la visibilité du bouton MAJ des licences des AMP (dépend du droit 139 et 1)"
			};
			// && short-circuits, so id 1 is only looked up when 139 passes.
			if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "139") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "1"))
			{
				result.RightType = RightType.Creation;
			}
			else
			{
				result.RightType = RightType.None;
			}
			return result;
		}

		/// <summary>
		/// Three conditions joined by &amp;&amp;: an Edition-level HasRight on 99 and on 215, plus
		/// 186 not None. Evaluation stops at the first failing check.
		/// </summary>
		internal static FunctionPV CalculateFunction10484(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10484",
				Label = "Droit sur la forme Substances\u00A0actives\u00A0par\u00A0parcelle Synthèse",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "215", RightKind.Edition) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same condition as 10483: neither 259 nor 178 may be None. Editing only one of the two
		/// methods would let this form and its edition right disagree.
		/// </summary>
		internal static FunctionPV CalculateFunction10482(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10482",
				Label = "Droit sur la forme Page de titre Plan d'épandage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "259") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Identical test to 10482 on ids 259 and 178; only the Id and Label differ.
		/// </summary>
		internal static FunctionPV CalculateFunction10483(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10483",
				Label = "Droit sur l'édition Page de titre Plan d'épandage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "259") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Needs all three of 19, 150 and 283 to be other than None. If any one of them is None,
		/// the result stays None.
		/// </summary>
		internal static FunctionPV CalculateFunction10481(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10481",
				Label = "Droit sur exploitation d'achat",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "19") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "150") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "283"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// The initializer sets Creation, but the next statement overwrites RightType with the
		/// computed value. The initial value therefore has no effect on what is returned.
		/// </summary>
		internal static FunctionPV CalculateFunction10485(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10485",
				Label = "Droit sur la forme Indicateurs de pression au pâturage pour les vaches laitières",
				RightType = RightType.Creation
			};
			// Creation when neither 241 nor 102 is None. Example: 241 present with 102 None yields
			// None.
			result.RightType = ((!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "102")) ? RightType.Creation : RightType.None);
			return result;
		}

		/// <summary>
		/// Same condition as 10485 on 241 and 102. Here RightType is left out of the initializer
		/// and set only by the ternary.
		/// </summary>
		internal static FunctionPV CalculateFunction10486(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10486",
				Label = "Droit sur l'édition Indicateurs de pression au pâturage pour les vaches laitières"
			};
			result.RightType = ((!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "102")) ? RightType.Creation : RightType.None);
			return result;
		}

		/// <summary>
		/// Mixes two kinds of check. It needs a Creation-level HasRight on both 4 and 24 and a
		/// non-None test on 241, and all three must pass.
		/// </summary>
		internal static FunctionPV CalculateFunction10487(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10487",
				Label = "Droit sur l'import TelePAC mise à jour et n° des parcelles (XML)",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Creation) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241") && FunctionManagerHelper.HasRight(parameter.Functions, "24", RightKind.Creation))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Depends on a single id. IsRightTypeCreation succeeding on 228 gives Creation and failing
		/// gives None. Both branches assign because the initializer omits RightType.
		/// </summary>
		internal static FunctionPV CalculateFunction10363(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10363",
				Label = "Droit sur l'intra-parcellaire"
			};
			if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "228"))
			{
				result.RightType = RightType.Creation;
			}
			else
			{
				result.RightType = RightType.None;
			}
			return result;
		}

		/// <summary>
		/// First of six methods, 10495 through 10500, that share the exact condition that 130 and
		/// 178 are both not None. They differ only in Id and Label.
		/// </summary>
		internal static FunctionPV CalculateFunction10495(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10495",
				Label = "Droit sur la forme PPF détaillé N Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same 130/178 condition as 10495; Creation only when both ids are non-None.
		/// </summary>
		internal static FunctionPV CalculateFunction10496(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10496",
				Label = "Droit sur la forme PPF détaillé NPK Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same 130/178 condition as 10495 and 10496.
		/// </summary>
		internal static FunctionPV CalculateFunction10497(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10497",
				Label = "Droit sur la forme PPF détaillé NPKCaMgS Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same 130/178 condition as the other methods in the 10495–10500 group.
		/// </summary>
		internal static FunctionPV CalculateFunction10498(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10498",
				Label = "Droit sur la l'édition PPF détaillé N Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same 130/178 condition as the rest of the 10495–10500 group. Its Label text matches that
		/// of 10496, but the Id keeps the two results distinct.
		/// </summary>
		internal static FunctionPV CalculateFunction10499(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10499",
				Label = "Droit sur la forme PPF détaillé NPK Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same 130/178 condition. Its Label text matches that of 10497, but it is returned under
		/// Id 10500.
		/// </summary>
		internal static FunctionPV CalculateFunction10500(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10500",
				Label = "Droit sur la forme PPF détaillé NPKCaMgS Paysage",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Creation when 125 and 275 are both not None; if either is None the result is None.
		/// </summary>
		internal static FunctionPV CalculateFunction10501(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10501",
				Label = "Droit sur la forme PER",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "275"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// First of four methods, 10491 through 10494, that depend only on an Edition-level
		/// HasRight check on 276. Their results are therefore equal for any given Functions.
		/// </summary>
		internal static FunctionPV CalculateFunction10491(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10491",
				Label = "Droit sur la famille d'édition Bilan des ventes",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "276", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same single Edition-level check on 276 as 10491.
		/// </summary>
		internal static FunctionPV CalculateFunction10492(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10492",
				Label = "Droit sur l'édition Bilan des ventes",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "276", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same single Edition-level check on 276 as 10491 and 10492.
		/// </summary>
		internal static FunctionPV CalculateFunction10493(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10493",
				Label = "Droit sur la forme Bilan des ventes par produit récolté",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "276", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same single Edition-level check on 276 as the rest of the 10491–10494 group.
		/// </summary>
		internal static FunctionPV CalculateFunction10494(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10494",
				Label = "Droit sur la forme Bilan des ventes par client",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "276", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Function 150 must be Creation, and at least one of 241, 243, 183, 246 or 245 must be
		/// Creation as well. The parentheses make the || group a single operand of &amp;&amp;.
		/// Example: 150 and 246 both Creation gives Creation. 150 Creation with none of the five
		/// gives None. Any of the five without 150 also gives None.
		/// </summary>
		internal static FunctionPV CalculateFunction10502(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10502",
				Label = "Droit sur l'import BellatroCompta"
			};
			// Because of short-circuiting, the five alternatives are only checked when 150 passes,
			// and they stop at the first one that succeeds.
			if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "150") && (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "241") || FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "243") || FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "183") || FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "246") || FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "245")))
			{
				result.RightType = RightType.Creation;
			}
			else
			{
				result.RightType = RightType.None;
			}
			return result;
		}

		/// <summary>
		/// Needs only an Edition-level right on 275, whereas the matching edition right 10519 also
		/// needs 125.
		/// </summary>
		internal static FunctionPV CalculateFunction10518(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10518",
				Label = "Droit sur la forme SuissBilanz",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "275", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Requires Edition-level rights on both 275 and 125. It can therefore be None while form
		/// 10518 is Creation, for example when 275 passes and 125 does not.
		/// </summary>
		internal static FunctionPV CalculateFunction10519(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10519",
				Label = "Droit sur l'édition SuissBilanz",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "275", RightKind.Edition) && FunctionManagerHelper.HasRight(parameter.Functions, "125", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// A single Creation-level HasRight check on 99 decides the result.
		/// </summary>
		internal static FunctionPV CalculateFunction10520(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10520",
				Label = "Droit sur l'import d'intervention entre Géofolia",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Creation))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Combines IsRightTypeCreation on 4 with a Creation-level HasRight on 99. These are two
		/// different helper calls, so each check stays written with its own helper.
		/// </summary>
		internal static FunctionPV CalculateFunction10521(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10521",
				Label = "Droit sur l'import d'interventions d'épandage",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "4") && FunctionManagerHelper.HasRight(parameter.Functions, "99", RightKind.Creation))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Function 293 must not be None, and 99 must pass IsRightTypeCreation, which is a
		/// different test from the non-None check used on 293.
		/// </summary>
		internal static FunctionPV CalculateFunction10531(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10531",
				Label = "Droit sur la liaison Farm Track",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "293") && FunctionManagerHelper.IsRightTypeCreation(parameter.Functions, "99"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// First of four methods, 10527, 10528, 10529 and 10537, all gated on the same
		/// Edition-level right on 138.
		/// </summary>
		internal static FunctionPV CalculateFunction10527(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10527",
				Label = "Droit sur la famille d'édition HVE",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "138", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same Edition-level check on 138 as 10527.
		/// </summary>
		internal static FunctionPV CalculateFunction10528(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10528",
				Label = "Droit sur la forme Infrastructures Agro Ecologique (IAE)",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "138", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same Edition-level check on 138 as 10527 and 10528.
		/// </summary>
		internal static FunctionPV CalculateFunction10529(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10529",
				Label = "Droit sur l'édition Infrastructures Agro Ecologique (IAE)",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "138", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same Edition-level check on 138 as the other methods of this group, despite the larger
		/// Id.
		/// </summary>
		internal static FunctionPV CalculateFunction10537(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10537",
				Label = "Droit sur la catégorie d'édition HVE",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "138", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// First of three methods, 10504 through 10506, that grant Creation whenever 143 is not
		/// None. This is a different test on 143 from the Edition-level HasRight used by 10460.
		/// </summary>
		internal static FunctionPV CalculateFunction10504(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10504",
				Label = "Droit sur la forme Avances en terre",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same non-None test on 143 as 10504.
		/// </summary>
		internal static FunctionPV CalculateFunction10505(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10505",
				Label = "Droit sur l'édition Avances en terre",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// Same non-None test on 143 as 10504 and 10505.
		/// </summary>
		internal static FunctionPV CalculateFunction10506(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10506",
				Label = "Droit sur la famille d'édition avances en terre",
				RightType = RightType.None
			};
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// The initializer lists its properties in a different order but ends in the same state,
		/// with RightKind Edition and RightType None. The || means an Edition-level right on either
		/// 170 or 171 is enough, and 171 is only checked when 170 fails.
		/// </summary>
		internal static FunctionPV CalculateFunction10540(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				Id = "10540",
				Label = "Droit sur l’export des objets secondaires",
				RightType = RightType.None,
				RightKind = RightKinds.Edition
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "170", RightKind.Edition) || FunctionManagerHelper.HasRight(parameter.Functions, "171", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}

		/// <summary>
		/// The method name omits the id, which is 10541. RightType is computed inside the
		/// initializer: None exactly when IsRightTypeNone is true for 143, and Creation otherwise.
		/// </summary>
		internal static FunctionPV CalculateFunctionThemesEco(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10541",
				Label = "Thèmes économiques",
				RightType = (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "143") ? RightType.None : RightType.Creation)
			};
			return result;
		}

		/// <summary>
		/// Id 10542. It follows 125 the same way the previous method follows 143, inverting
		/// IsRightTypeNone directly in the initializer.
		/// </summary>
		internal static FunctionPV CalculateFunctionThemesFerti(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10542",
				Label = "Thèmes fumure",
				RightType = (FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125") ? RightType.None : RightType.Creation)
			};
			return result;
		}

		/// <summary>
		/// Id 10543. Creation only when 99, 186 and 241 are all not None; a single None among them
		/// yields None.
		/// </summary>
		internal static FunctionPV CalculateFunctionThemesIft(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10543",
				Label = "Thèmes IFT",
				RightType = ((!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "241")) ? RightType.Creation : RightType.None)
			};
			return result;
		}

		/// <summary>
		/// Four conditions must all hold: 286 and 279 not None, plus a Suppression-level HasRight
		/// on both 170 and 36. This is the only method in the file that passes
		/// RightKind.Suppression.
		/// </summary>
		internal static FunctionPV CalculateFunction10544(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10544",
				Label = "Droit sur la saisie des sources de données cartographique",
				RightType = ((!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "286") && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "279") && FunctionManagerHelper.HasRight(parameter.Functions, "170", RightKind.Suppression) && FunctionManagerHelper.HasRight(parameter.Functions, "36", RightKind.Suppression)) ? RightType.Creation : RightType.None)
			};
			return result;
		}

		/// <summary>
		/// Both branches assign RightType because the initializer omits it. The result is Creation
		/// exactly when HasRight finds an Edition-level right on 285.
		/// </summary>
		internal static FunctionPV CalculateFunction10538(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10538",
				Label = "Droit sur l'export du carnet d'entretien"
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "285", RightKind.Edition))
			{
				result.RightType = RightType.Creation;
			}
			else
			{
				result.RightType = RightType.None;
			}
			return result;
		}

		/// <summary>
		/// Needs an Edition-level right on 4 and 178 not None. With 4 at Edition level but 178
		/// None, the result stays None.
		/// </summary>
		internal static FunctionPV CalculateFunction10545(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV result = new FunctionPV
			{
				RightKind = RightKinds.Edition,
				Id = "10545",
				Label = "Droit sur les éditions assolement détaillé",
				RightType = RightType.None
			};
			if (FunctionManagerHelper.HasRight(parameter.Functions, "4", RightKind.Edition) && !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				result.RightType = RightType.Creation;
			}
			return result;
		}
	}
}
