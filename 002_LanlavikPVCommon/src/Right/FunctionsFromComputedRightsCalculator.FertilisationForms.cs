using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Right
{
	internal static partial class FunctionsFromComputedRightsCalculator
	{
		#region Calcul droit sur forme LBP de fertilisation
		/// <summary>
		/// Calcule le droit sur la forme "Cahier de Page de titre" ou "Cahier de fertilisation"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Cahier de fertisation","Cahier NPK","Cahier de fertilisation" 
		///		- Combiné avec 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10101(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			// Each call builds a new FunctionPV, so results from different calls never share
			// state.
			FunctionPV f = new FunctionPV();
			// Every form in this file is a printing right; only the RightType differs between
			// users.
			f.RightKind = RightKinds.Printing;
			// The Id is a text key that matches the number in the method name; callers can look up
			// results by it, so it must stay unique across forms.
			f.Id = "10101";
			f.Label = "Droit sur la forme Cahier de Page de titre - Cahier de fertilisation";
			// Refusal is the starting value, so any path that does not reach the assignment below
			// returns None. Only two outcomes exist for every method in this file: None or Full.
			// No partial right is produced.
			f.RightType = RightType.None;
			// All listed options must be other than None; && stops at the first option that is
			// None, so later options are not looked up. With 99 granted and 178 None the result is
			// None.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Cahier fertilisation N Total"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Cahier fertilisation N Total"
		///		- Combiné avec 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10067(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10067";
			f.Label = "Droit sur la forme Cahier de fertilisation N Total";
			f.RightType = RightType.None;
			// Requires 99 and 178, the same pair as form 10101.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Cahier de fertilisation N Efficace"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Cahier de fertilisation N efficace"
		///		- Combiné avec 
		///			titre PV modifiable terrain 125
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10068(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10068";
			f.Label = "Droit sur la forme Cahier de fertilisation N Efficace";
			f.RightType = RightType.None;
			// Three options are required here, one more than forms 10101 and 10067: 99, 125 and
			// 178. A user holding 99 and 178 but not 125 gets None for this form while still
			// getting Full for 10101.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125")		//titre PV modif terrain
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Cahier de fertilisation NPK Efficace"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Cahier de fertilisation NPK efficace"
		///		- Combiné avec 
		///			titre PV modifiable terrain 125
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10070(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10070";
			f.Label = "Droit sur la forme Cahier de fertilisation NPK Efficace";
			f.RightType = RightType.None;
			// Same three required options as form 10068: 99, 125 and 178. All three must be other
			// than None for Full.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125")		//titre PV modif terrain
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Apports organiques d'avant hiver du réalisé"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Apports organiques d'avant hiver du réalisé"
		///		- Combiné avec 
		///			titre PV modifiable terrain 125
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10325(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10325";
			// The label contains a non-breaking space (U+00A0) after "forme"; any comparison or
			// search on this label must match that character, not an ordinary space.
			f.Label = "Droit sur la forme \u00A0Apports organiques d'avant hiver du réalisé";
			f.RightType = RightType.None;
			// Requires 99, 125 and 178, like the other N and NPK efficace forms. Missing any one
			// of them leaves the right at None.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "125")		//titre PV modif terrain
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		#endregion

		#region Calcul droit sur forme LBP de phyto
		/// <summary>
		/// Calcule le droit sur la forme "Registre phytosanitaire"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre phytosanitaire"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10071(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10071";
			f.Label = "Droit sur la forme Registre phytosanitaire";
			f.RightType = RightType.None;
			// Phytosanitary forms require option 44 in place of 125: 99, 44 and 178 must all be
			// other than None.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre phyto des parcelles"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre phyto des parcelles"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10125(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10125";
			f.Label = "Droit sur la forme Registre phyto des parcelles";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178, the same rule as every form in this region.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre phyto des parcelles suivi en conseil"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre phyto des parcelles suivi en conseil"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10126(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10126";
			f.Label = "Droit sur la forme Registre phyto des parcelles suivi en conseil";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178; refusal of any one leaves None.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre de traitement des locaux de stockage (page 3.4 Cuaderno ESP)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre de traitement des locaux de stockage (page 3.4 Cuaderno ESP)"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10127(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10127";
			f.Label = "Droit sur la forme Registre de traitement des locaux de stockage (page 3.4 Cuaderno ESP)";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178, the same rule as the other phytosanitary forms.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre de traitement des moyens de transport (page 3.5 Cuaderno ESP)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre de traitement des moyens de transport (page 3.5 Cuaderno ESP)"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10128(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10128";
			f.Label = "Droit sur la forme Registre de traitement des moyens de transport (page 3.5 Cuaderno ESP)";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre de traitement des semences (page 3.2 Cuaderno ESP)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre de traitement des semences (page 3.2 Cuaderno ESP)"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10131(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10131";
			f.Label = "Droit sur la forme Registre de traitement des semences (page 3.2 Cuaderno ESP)";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Registre de traitement des récoltes (page 3.3 Cuaderno ESP)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Registre de traitement des récoltes (page 3.3 Cuaderno ESP)"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10132(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10132";
			f.Label = "Droit sur la forme Registre de traitement des récoltes (page 3.3 Cuaderno ESP)";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Page de titre - Registre phytosanitaire et IFT"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Utilisateurs pro : 99
		///		- LBP format pdf TERRAII "Page de titre - Registre phytosanitaire et IFT"
		///		- Combiné avec 
		///			titre PV modifiable 44 
		///			titre PV modifiable terrain dans le PDF 178 
		///</remarks>
		internal static FunctionPV CalculateFunction10425(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10425";
			f.Label = "Droit sur la forme Page de titre - Registre phytosanitaire et IFT";
			f.RightType = RightType.None;
			// Requires 99, 44 and 178, even though this form is a title page.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "44")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
		#endregion

		#region Calcul droit sur forme LBP plans de fumure
		/// <summary>
		/// Calcule le droit sur la forme "Liste des parcelles (sans îlots)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit sur LBP pro : 54
		///		- Sans droit sur module îlot : 24
		///		- LBP format pdf TERRAII "Liste des parcelles"
		///</remarks>
		internal static FunctionPV CalculateFunction10072(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10072";
			f.Label = "Droit sur la forme Liste des parcelles (sans îlots)";
			f.RightType = RightType.None;
			// Unlike the other forms in this file, option 24 is tested without negation: the form
			// is granted only when the user holds option 54 and does not hold option 24. A user
			// holding both 54 and 24 gets RightType.None here. Holding 24 therefore takes this
			// form away rather than adding to it, so a licence upgrade that adds 24 removes
			// access.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "54")
			    && FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Assolement par culture (sans îlots)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit sur LBP pro : 54
		///		- Sans droit sur module îlot : 24
		///		- LBP format pdf TERRAII "Assolement par culture (sans îlots)"
		///</remarks>
		internal static FunctionPV CalculateFunction10073(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10073";
			f.Label = "Droit sur la forme Assolement par culture (sans îlots)";
			f.RightType = RightType.None;
			// Same inverted test as form 10072: option 54 must be held and option 24 must be
			// absent. With 54 granted and 24 granted the result stays None; with 54 granted and 24
			// at None the result is Full.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "54")
				&& FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "24"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		#endregion

		#region Calcul droit sur forme LBP chantier
		/// <summary>
		/// Calcule le droit sur la forme "Bilan des IFT par exploitation"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro : 99
		///		- Droit chantier : 186
		///</remarks>
		internal static FunctionPV CalculateFunction10139(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10139";
			f.Label = "Droit sur la forme Bilan des IFT par exploitation";
			f.RightType = RightType.None;
			// Requires options 99 and 186 together; either one at None refuses the form.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "IFT par parcelle et par appro"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro : 99
		///		- Droit chantier : 186
		///</remarks>
		internal static FunctionPV CalculateFunction10140(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10140";
			f.Label = "Droit sur la forme IFT par parcelle et par appro";
			f.RightType = RightType.None;
			// Requires options 99 and 186 together.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
		#endregion

		#region Calcul droit sur forme LBP chantier
		/// <summary>
		/// Calcule le droit sur la forme "Fiche de chantier"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro : 99
		///		- Droit chantier : 186
		///</remarks>
		internal static FunctionPV CalculateFunction10075(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10075";
			f.Label = "Droit sur la forme Fiche de chantier";
			f.RightType = RightType.None;
			// Requires options 99 and 186 together, the same pair as the IFT forms above.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Fiche de chantier synthétique"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro : 99
		///		- Droit chantier : 186
		///</remarks>
		internal static FunctionPV CalculateFunction10088(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10088";
			f.Label = "Droit sur la forme Fiche de chantier synthétique";
			f.RightType = RightType.None;
			// Requires options 99 and 186 together.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
		#endregion

		#region Calcul droit sur forme LBP de fertilisation prévisionnelle
		/// <summary>
		/// Calcule le droit sur la forme "Apports prévisionnels N du PPF"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Fertilisation_Apports_NBal"
		///</remarks>
		internal static FunctionPV CalculateFunction10113(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10113";
			f.Label = "Droit sur la forme Apports prévisionnels N du PPF";
			f.RightType = RightType.None;
			// Forecast fertilisation forms use option 130 with 178, not 99: a user holding 99 and
			// 178 but not 130 gets None here.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "PPF détaillé NPK Portrait"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10077(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10077";
			f.Label = "Droit sur la forme PPF détaillé NPK Portrait";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Page de titre - Plan de fumure prévisionnel"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Page de titre - Plan de fumure prévisionnel"
		///</remarks>
		internal static FunctionPV CalculateFunction10100(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10100";
			f.Label = "Droit sur la forme Page de titre - Plan de fumure prévisionnel";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Nord France"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10105(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10105";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Nord France";
			f.RightType = RightType.None;
			// Requires 130 and 178; the regional variants below share this exact rule, so they are
			// granted or refused together.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Bretagne"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10106(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10106";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Bretagne";
			f.RightType = RightType.None;
			// Requires 130 and 178, like the other regional dose forms.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Céréales à paille et maïs Sud-Ouest"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10107(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10107";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Céréales à paille et maïs Sud-Ouest";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Lorraine"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10108(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10108";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Lorraine";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Maïs Rhone-Alpes"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///</remarks>
		internal static FunctionPV CalculateFunction10109(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10109";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Maïs Rhone-Alpes";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
		
		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Haute Normandie"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10364(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10364";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Haute Normandie";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Dose forfaitaire"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10110(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10110";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Dose forfaitaire";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Prairies"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote"
		///</remarks>
		internal static FunctionPV CalculateFunction10111(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10111";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Prairies";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Calcul de la dose prévisionnelle d'azote Prairies"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Calcul de la dose prévisionnelle d'azote" 
		///</remarks>
		internal static FunctionPV CalculateFunction10112(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10112";
			f.Label = "Droit sur la forme Calcul de la dose prévisionnelle d'azote Prairies";
			f.RightType = RightType.None;
			// Requires 130 and 178. The Id, not the label, tells this form apart from 10111, since
			// both carry the same label.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Apports prévisionnels NPK du PPF"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Fertilisation_Apports_NPKS_Bal"
		///</remarks>
		internal static FunctionPV CalculateFunction10114(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10114";
			f.Label = "Droit sur la forme Apports prévisionnels NPK du PPF";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "PPF détaillé N Portrait"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "PPF_Detaille_N"
		///</remarks>
		internal static FunctionPV CalculateFunction10076(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10076";
			f.Label = "Droit sur la forme PPF détaillé N Portrait";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Apports prévisionnels NPKCaMgS du PPF"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Fertilisation_Apports_NPKCaMgS_Bal"
		///</remarks>
		internal static FunctionPV CalculateFunction10115(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10115";
			f.Label = "Droit sur la forme Apports prévisionnels NPKCaMgS du PPF";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Apports organiques d'avant hiver du plan de fumure"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Fertilisation_ApportsOrga_AvantHiver_Bal"
		///</remarks>
		internal static FunctionPV CalculateFunction10324(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10324";
			f.Label = "Droit sur la forme Apports organiques d'avant hiver du plan de fumure";
			f.RightType = RightType.None;
			// Requires 130 and 178.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
		#endregion

		/// <summary>
		/// Calcule le droit sur la forme "Effectif des animaux"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit batiment 116
		///		- Droit chantier 186
		///</remarks>
		internal static FunctionPV CalculateFunction10079(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10079";
			f.Label = "Droit sur la forme Effectif des animaux";
			f.RightType = RightType.None;
			// Requires options 116 and 186 together; this is the only form in the file that
			// depends on 116.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "116")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Stock d'effluents"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit parcelle 41, droit rotation 42
		///		- Droit chantier 186
		///</remarks>
		internal static FunctionPV CalculateFunction10080(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10080";
			f.Label = "Droit sur la forme Stock d'effluents";
			f.RightType = RightType.None;
			// Either option 41 or option 42 opens the outer gate; they are alternatives, not both
			// required. Option 186 is then required in every case. For example, 41 None, 42
			// granted and 186 granted gives Full, while 41 and 42 granted but 186 None stays None.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "41")
				|| !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "42"))
			{
				// Nested rather than joined with && so that the OR of 41 and 42 is not mixed up
				// with the required 186 by operator precedence. Folding it into one condition
				// needs parentheses around the OR.
				if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
				{
					f.RightType = RightType.Full;
				}
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Balance globale azotée prévisionnelle"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit utilisateur 130
		///		- Droit utilisateur Fertiligest 178
		///		- LBP format pdf TERRAII "Balance globale azotée prévisionnelle"
		///</remarks>
		internal static FunctionPV CalculateFunction10081(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10081";
			// The label contains two spaces after "forme". Code that matches labels as text must
			// keep them.
			f.Label = "Droit sur la forme  Balance globale azotée prévisionnelle";
			f.RightType = RightType.None;
			// Requires 130 and 178, the same pair as the forecast fertilisation forms.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "178"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Bilan de fin de culture"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro 99
		///		- Droit utilisateur 130
		///		- Droit chantier 186
		///</remarks>
		internal static FunctionPV CalculateFunction10083(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10083";
			f.Label = "Droit sur la forme Bilan de fin de culture";
			f.RightType = RightType.None;
			// Three options are required: 99, 130 and 186. This mixes the pro option with the
			// forecast option and the site option, so holding either pair alone is not enough.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}

		/// <summary>
		/// Calcule le droit sur la forme "Fertilisation Plan de fumure (Réalisé NPK)"
		/// </summary>
		/// <remarks>
		///		option de calcul :
		///		- Droit LBP pro 99
		///		- Droit utilisateur 130
		///		- Droit chantier 186
		///</remarks>
		internal static FunctionPV CalculateFunction10099(FunctionsFromComputedRightsCalculatorParameter parameter)
		{
			FunctionPV f = new FunctionPV();
			f.RightKind = RightKinds.Printing;
			f.Id = "10099";
			f.Label = "Droit sur la forme Fertilisation Plan de fumure (Réalisé NPK)";
			f.RightType = RightType.None;
			// Requires 99, 130 and 186, the same rule as form 10083.
			if (!FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "99")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "130")
				&& !FunctionManagerHelper.IsRightTypeNone(parameter.Functions, "186"))
			{
				f.RightType = RightType.Full;
			}
			return f;
		}
	}
}
