/*
 * Translates a plot's organic-intake frequency between the list kinds used by the nitrogen
 * methods: N, the BRET list (GBRETBRETOrganicIntakeFreq), GBRET, the integer GBRET GC scale and
 * the meadow list. It also fills in a plot's frequency from the previous plot's, maps a grass age
 * to a list entry, and wraps static lookups of crop and department codes. Every list id is looked
 * up on demand through the injected FertiListDataHelperService by pairing a FertiListDataKind with
 * one of the code constants below. The mapping to use is chosen from the plot's FertiPlotNResult
 * method code (BRET, HNORMANDIE) and main formula code (F_X_CAUPrairie, the F_X_GBRET_ formulas).
 * The equivalence methods only read and return values, while InitOrganicIntakeFreq and its two
 * private helpers write into the current plot's FertiPlotDescription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Instance methods depend on the injected list-data helper; the static methods further down
	/// use no instance state and can be called without an instance.
	/// </summary>
	public class FertiHelperService
	{
		/// <summary>
		/// Source of every list id compared or returned here. Each comparison does a fresh lookup
		/// through it, because this class caches no ids of its own.
		/// </summary>
		private readonly FertiListDataHelperService _fertiListDataHelperService;
		#region "GBRET - 18318:[MERCURIALE] [Chantier] #26298- Réutiliser la logique existante de l'exu principale sur l'adaptation GBRET"

		#region "Constantes"

		#region "Pâturage/Ligneux"
		/// <summary>
		/// Codes looked up only in the MeadowOrganicIntakeFreq list, which is the frequency used
		/// when the main formula is F_X_CAUPrairie.
		/// </summary>
		private const string NeverMeadowOrganicIntakeFreq = "NOGRAZING";
		/// <summary>
		/// Maps to and from EVERY2YEARS in the N and BRET lists when values are carried between a
		/// meadow plot and a non-meadow plot.
		/// </summary>
		private const string OneYearTwoMeadowOrganicIntakeFreq = "GRAZING1YEAROF2";
		/// <summary>
		/// Maps to and from EVERYYEARS in the N and BRET lists.
		/// </summary>
		private const string EachYearMeadowOrganicIntakeFreq = "GRAZINGEACHYEAR";
		#endregion

		#region "BRET/GBRET/N Apports organiques"
		/// <summary>
		/// Used only as a code of the GBRETBRETOrganicIntakeFreq list, in
		/// InitMeadowOrganicIntakeFreq.
		/// </summary>
		private const string NeverOrganicIntakeFreq = "NEVER";
		/// <summary>
		/// Codes shared by several list kinds: the same string is looked up in
		/// GBRETBRETOrganicIntakeFreq, NOrganicIntakeFreq and GBRETOrganicIntakeFreq. Equivalence
		/// is therefore mostly "same code, different kind".
		/// </summary>
		private const string EveryYearOrganicIntakeFreq = "EVERYYEARS";
		private const string EveryTwoYearOrganicIntakeFreq = "EVERY2YEARS";
		private const string EveryTwoToThreeYearOrganicIntakeFreq = "EVERY2TO3YEARS";
		/// <summary>
		/// Used only with GBRETOrganicIntakeFreq. It is the GBRET counterpart of EVERY2TO3YEARS in
		/// the other lists.
		/// </summary>
		private const string GBRETTwoToThreeYearOrganicIntakeFreq = "TWOYEARSOF3";
		/// <summary>
		/// Used only with GBRETOrganicIntakeFreq. Both EVERY3TO4YEARS and EVERY5TO10YEARS collapse
		/// onto it, so a GBRET value of this code cannot be mapped back to a single BRET or N code.
		/// </summary>
		private const string GBRETThreeYearAndMoreOrganicIntakeFreq = "EVERY3YEARSANDMORE";
		private const string EveryThreeToFourYearOrganicIntakeFreq = "EVERY3TO4YEARS";
		private const string EveryFiveToTenYearOrganicIntakeFreq = "EVERY5TO10YEARS";
		#endregion

		#endregion

		/// <summary>
		/// The helper is stored as given; every instance method calls it, so it must be supplied
		/// before any of them is used.
		/// </summary>
		public FertiHelperService(FertiListDataHelperService fertiListDataHelperService)
		{
			_fertiListDataHelperService = fertiListDataHelperService;
		}


		#region "Fonctions d'équivalence"

		/// <summary>
		/// Fonction d'équivalence pour N Apports organiques en fonction des paramètres (BRET) de la parcelle
		/// </summary>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="bretOrganicIntakeFreqId">Fréquence des apports organiques (BRET)</param>
		/// <returns>Fréquence des apports organiques (N)</returns>
		public Guid NFBretOrganicIntakeFreqEquivalence(FertiPlot fertiPlot, Guid? bretOrganicIntakeFreqId)
		{
			// The mapping applies only when the plot has an N result with a main formula code, the
			// BRET id is non-empty, and the method is BRET or HNORMANDIE or the formula is one of
			// the four GBRET formulas. Note that F_X_GBRET_GC, LEGINDUST and FORFAITAIRE are
			// accepted here but not in the GBRET conversions below.
			if ((fertiPlot != null) 
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode != null)
				&& (!GuidHelper.IsNullOrEmpty(bretOrganicIntakeFreqId))
				&& ((fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE)))
			{
				// Each branch maps a BRET-list id to the N-list id that has the same code. For
				// example, the BRET entry EVERY3TO4YEARS returns the N entry EVERY3TO4YEARS.
				if (bretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq);

				if (bretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq);

				if (bretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

				if (bretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq);

				if (bretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq);					
			}

			// Reached when the conditions above fail or the BRET id matches none of the five
			// codes; the plot's own N frequency is then kept if set.
			if((fertiPlot != null)
				&& GuidHelper.IsNullOrEmpty(fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId) == false)
			{
				return fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId;
			}

			// Last fallback, so this method never yields an empty result when the helper returns a
			// default id for the N list.
			return _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq);
		}


		/// <summary>
		/// Fonction d'équivalence pour BRET Apports organiques en fonction des paramètres (BRET) de la parcelle
		/// </summary>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="inputFertilizerBretOrganicIntakeFreqId">Fréquence des apports organiques (GBRET)</param>
		/// <returns>Fréquence des apports organiques (BRET)</returns>
		public Guid? GBRETFromBretOrganicIntakeFreqEquivalence(FertiPlot fertiPlot, Guid? inputFertilizerBretOrganicIntakeFreqId)
		{
			// Accepted only for the BRET or HNORMANDIE method or the F_X_GBRET_PRAIRIE formula;
			// F_X_GBRET_GC plots are handled by the integer conversion below instead.
			if ((fertiPlot != null) 
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult != null) 
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != null) 
				&& ((fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE)
					|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE)))
			{

				// An empty input returns null rather than a default id, as does any code outside
				// the five listed below.
				if (GuidHelper.IsNullOrEmpty(inputFertilizerBretOrganicIntakeFreqId))
					return null;

				// EVERYYEARS and EVERY2YEARS keep their code, EVERY2TO3YEARS becomes TWOYEARSOF3,
				// and both EVERY3TO4YEARS and EVERY5TO10YEARS become EVERY3YEARSANDMORE.
				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq);

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETTwoToThreeYearOrganicIntakeFreq);

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq);

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq);
			}

			// Null also covers a null plot and any plot outside the accepted method or formula
			// codes.
			return null;
		}


		/// <summary>
		/// Fonction d'équivalence pour BRET GC Apports organiques en fonction des paramètres (BRET) de la parcelle
		/// </summary>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="inputFertilizerBretOrganicIntakeFreqId">Fréquence des apports organiques (GBRET)</param>
		/// <returns>Fréquence des apports organiques (BRET GC)</returns>
		public int? GBRETGCFromBretOrganicIntakeFreqEquivalence(FertiPlot fertiPlot, Guid? inputFertilizerBretOrganicIntakeFreqId)
		{
			// Only plots whose main formula is F_X_GBRET_GC receive a number; every other plot
			// gets null.
			if ((fertiPlot != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC))
			{
				// Empty input returns null instead of zero, which keeps it distinct from a real
				// frequency on the integer scale.
				if (GuidHelper.IsNullOrEmpty(inputFertilizerBretOrganicIntakeFreqId))
					return null;

				// The scale runs 10, 7, 5, 3 and 2 from most to least frequent.
				// GBRETFromGRETGCOrganicIntakeFreqEquivalence reads it back with thresholds 9, 7,
				// 4 and 1, so 10→EVERYYEARS, 7→TWOYEARSOF3 and 5→EVERY2YEARS, while both 3 and 2
				// come back as EVERY3YEARSANDMORE.
				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return 10;

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
					return 7;

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return 5;

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
					return 3;

				if (inputFertilizerBretOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
					return 2;
			}

			return null;
		}


		/// <summary>
		/// Fonction d'équivalence pour BRET Apports organiques en fonction des paramètres (GBRET GC) de la parcelle.
		/// </summary>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="inputFertilizerGRETGCOrganicIntakeFreq">Fréquence des apports organiques (GBRET GC).</param>
		/// <returns>Fréquence des apports organiques (BRET)</returns>
		public Guid? GBRETFromGRETGCOrganicIntakeFreqEquivalence(FertiPlot fertiPlot, int? inputFertilizerGRETGCOrganicIntakeFreq)
		{
			// Reverse of the integer scale, again limited to F_X_GBRET_GC plots.
			if ((fertiPlot != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC))
			{
				// Zero is treated like null, so a plot with no value on the integer scale gets no
				// GBRET id.
				if ((inputFertilizerGRETGCOrganicIntakeFreq == null) || (inputFertilizerGRETGCOrganicIntakeFreq.Value == 0))
					return null;

				// The thresholds are checked from the highest down, so each value falls into the
				// first band it reaches. For example, 8 fails ">= 9", passes ">= 7" and returns
				// TWOYEARSOF3; 6 returns EVERY2YEARS; 1 to 3 return EVERY3YEARSANDMORE.
				if (inputFertilizerGRETGCOrganicIntakeFreq.Value >= 9)
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq);

				if (inputFertilizerGRETGCOrganicIntakeFreq.Value >= 7)
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETTwoToThreeYearOrganicIntakeFreq);

				if (inputFertilizerGRETGCOrganicIntakeFreq.Value >= 4)
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

				if (inputFertilizerGRETGCOrganicIntakeFreq.Value >= 1)
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq);					
			}

			// Also reached for negative values, which pass none of the thresholds.
			return null;
		}


		/// <summary>
		/// Fonction d'équivalence pour BRET GC Apports organiques en fonction des paramètres (GBRET) de la parcelle.
		/// </summary>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="inputFertilizerGRETOrganicIntakeFreqId">Fréquence des apports organiques (GBRET)</param>
		/// <returns>Fréquence des apports organiques (BRET GC)</returns>
		public int? GBRETGCFromGRETOrganicIntakeFreqEquivalence(FertiPlot fertiPlot, Guid? inputFertilizerGRETOrganicIntakeFreqId)
		{
			// Unlike the other integer conversions, this one requires the F_X_GBRET_PRAIRIE
			// formula and reads GBRET-list ids rather than BRET-list ids.
			if ((fertiPlot != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != null)
				&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE))
			{

				// Empty ids return null, as does any GBRET id other than the four handled below.
				if (GuidHelper.IsNullOrEmpty(inputFertilizerGRETOrganicIntakeFreqId))
					return null;

				// Scale 10, 7, 5 and 3 for EVERYYEARS, TWOYEARSOF3, EVERY2YEARS and
				// EVERY3YEARSANDMORE. The value 2 is never produced here because the GBRET list
				// has no separate five-to-ten-years entry.
				if (inputFertilizerGRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return 10;

				if (inputFertilizerGRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETTwoToThreeYearOrganicIntakeFreq))
					return 7;

				if (inputFertilizerGRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return 5;

				if (inputFertilizerGRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq))
					return 3;
			}

			return null;
		}



		/// <summary>
		/// Retourne l'id du datafile de Fréquence des apports organiques (GBRET) en fonction de l'id du datafile de Fréquence des apports organiques (N).
		/// </summary>
		/// <param name="nfOrganicIntakeFreqId">Identifiant du datafile de Fréquence des apports organiques (N)</param>
		/// <returns>Identifiant du datafile de Fréquence des apports organiques (GBRET)</returns>
		public Guid? GBRETFromNFOrganicIntakeFreqEquivalence(Guid? nfOrganicIntakeFreqId)
		{
			// Needs no plot: the conversion depends only on the N-list id given.
			if (GuidHelper.IsNullOrEmpty(nfOrganicIntakeFreqId) == false)
			{
				// The N default is checked first, so it yields null even if it is also one of the
				// coded entries tested below.
				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq))
					return null;

				// Same collapse as the BRET-to-GBRET conversion: EVERY2TO3YEARS becomes
				// TWOYEARSOF3, and EVERY3TO4YEARS and EVERY5TO10YEARS both become
				// EVERY3YEARSANDMORE.
				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq);

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETTwoToThreeYearOrganicIntakeFreq);

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq);

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
					return _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETOrganicIntakeFreq, GBRETThreeYearAndMoreOrganicIntakeFreq);
			}

			// Null for an empty id and for any N code not listed above.
			return null;
		}


		/// <summary>
		/// Retourne la valeur de Fréquence des apports organiques (GBRET GC) en fonction du datafile de Fréquence des apports organiques (N).
		/// </summary>
		/// <param name="nfOrganicIntakeFreqId">Identifiant du datafile de Fréquence des apports organiques (N)</param>
		/// <returns>Valeur de Fréquence des apports organiques (GBRET GC)</returns>
		public int? GBRETGCFromNFOrganicIntakeFreqEquivalence(Guid? nfOrganicIntakeFreqId)
		{
			// Plot-independent counterpart of GBRETGCFromBretOrganicIntakeFreqEquivalence, reading
			// N-list ids instead.
			if (GuidHelper.IsNullOrEmpty(nfOrganicIntakeFreqId) == false)
			{
				// The default N id maps to null before any coded match is tried.
				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq))
					return null;

				// Same scale as the BRET-based conversion: 10, 7, 5, 3 and 2 for every year,
				// two-to-three years, two years, three-to-four years and five-to-ten years.
				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
					return 10;

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
					return 7;

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
					return 5;

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
					return 3;

				if (nfOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
					return 2;
			}

			// Null for empty ids and for codes outside the five above.
			return null;
		}
		#endregion

		#region "Fonction d'initialisation"

		/// <summary>
		/// Initialisation de la fréquence des apports organiques
		/// </summary>
		/// <param name="previousFertiPlot">Données de la parcelle précédente</param>
		/// <param name="fertiPlot">Données de la parcelle en cours</param>
		/// <param name="mainFormulaNCode">Code de la méthode de calcul</param>
		public void InitOrganicIntakeFreq(FertiPlot previousFertiPlot, FertiPlot fertiPlot, string mainFormulaNCode)
		{

			// Carrying a value over needs a previous plot whose N result has a main formula code.
			// Otherwise the current plot only receives defaults through
			// InitDefaultValuesOrganicIntakeFreq.
			if ((previousFertiPlot != null) 
				&& previousFertiPlot.FertiPlotDescription.FertiPlotNResult?.MainFormulaCode != null)
			{
 				// Because && binds tighter than ||, this reads as three alternatives. The previous
 				// plot must have its own kind of frequency filled: a meadow id for F_X_CAUPrairie,
 				// a BRET id for the BRET or HNORMANDIE method, or an N id for any other plot. A
 				// previous plot that lacks its own kind falls to the defaults even if another kind
 				// happens to be set.
 				if (((previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
						&& (!GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId)))
						|| ((previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
						|| (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE))
						&& (!GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId))
						|| ((previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUPrairie)
						&& (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.BRET)
						&& (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.HNORMANDIE)
						&& (!GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId))))
				{
					// This branch is for a current plot that uses the N list: its formula is not
					// F_X_CAUPrairie and its method is neither BRET nor HNORMANDIE. The method
					// code is read from fertiPlot's own N result, which is dereferenced without a
					// null check, so callers must supply it; the formula comes from
					// mainFormulaNCode.
					if ((mainFormulaNCode != FertiMainFormulaCode.F_X_CAUPrairie)
						&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.BRET)
						&& (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.HNORMANDIE))
					{
						// From a meadow plot, NOGRAZING and the meadow default give the N default,
						// GRAZING1YEAROF2 gives EVERY2YEARS, and GRAZINGEACHYEAR gives EVERYYEARS.
						// Any other meadow id leaves the current N frequency untouched.
						if (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
						{
							if ((previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, NeverMeadowOrganicIntakeFreq))
								|| (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.MeadowOrganicIntakeFreq)))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq);
								
							else if (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, OneYearTwoMeadowOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

							else if (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, EachYearMeadowOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq);									

						}
						else if ((previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
							|| (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE))
						{
							// From a BRET or HNORMANDIE plot, each BRET code is copied to the N
							// entry with the same code. An unmatched BRET id leaves the current N
							// frequency as it was.
							if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq);

							else if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq);

							else if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq);

							else if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq);

							else if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))
								fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq);
							
						}
						else
							fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId;
						
					}
					else					
						InitMeadowOrganicIntakeFreq(mainFormulaNCode, fertiPlot, previousFertiPlot);					
					
				}				
				else				
					InitDefaultValuesOrganicIntakeFreq(mainFormulaNCode, fertiPlot);
					
			}
			else
				InitDefaultValuesOrganicIntakeFreq(mainFormulaNCode, fertiPlot);


		}

		/// <summary>
		/// Called when there is no usable previous value. It writes exactly one field, chosen by
		/// the current plot's kind, and leaves the other frequency fields alone.
		/// </summary>
		private void InitDefaultValuesOrganicIntakeFreq(string mainFormulaNCode, FertiPlot fertiPlot)
		{
			// The N default is set only for plots that are neither meadow nor BRET or HNORMANDIE.
			if ((fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.BRET)
				 && (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.HNORMANDIE)
				 && (mainFormulaNCode != FertiMainFormulaCode.F_X_CAUPrairie))
				fertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq);
			
			else if (mainFormulaNCode == FertiMainFormulaCode.F_X_CAUPrairie)
				fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, NeverMeadowOrganicIntakeFreq);
			
			else if ((fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
				|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE))
				fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = null;			
		}

		/// <summary>
		/// Reached only from InitOrganicIntakeFreq when the current plot is F_X_CAUPrairie or uses
		/// the BRET or HNORMANDIE method, with a previous plot already known to be non-null. Three
		/// cases follow: meadow to meadow, other to meadow, and anything to BRET.
		/// </summary>
		private void InitMeadowOrganicIntakeFreq(string mainFormulaNCode, FertiPlot fertiPlot, FertiPlot previousFertiPlot)
		{
			// Meadow to meadow: the previous meadow value is carried over.
			if ((mainFormulaNCode == FertiMainFormulaCode.F_X_CAUPrairie)
				&& (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie))
			{					
				// NOGRAZING is not copied; it is reset to the meadow list's default entry. Every
				// other value, including an empty one, is copied as it stands.
				if ((!GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId))
					&& (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, NeverMeadowOrganicIntakeFreq)))
					fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = 	_fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.MeadowOrganicIntakeFreq);

				else
				fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId;											
				
			}
			else if (mainFormulaNCode == FertiMainFormulaCode.F_X_CAUPrairie)
			{
				// These flags keep an empty id from being compared with a list id. The N and BRET
				// ids are then tested side by side, so a previous plot with either one set can
				// seed the meadow value.
				bool bNFOrganicExists = !GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId);
				bool bBRETOrganicExists = !GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId);

				// The N default maps to NOGRAZING. This branch does not check the BRET id.
				if ((bNFOrganicExists) && (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.NOrganicIntakeFreq)))
					fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, NeverMeadowOrganicIntakeFreq);

				else 
					if ((bNFOrganicExists && (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq)))
						|| ((bBRETOrganicExists) && (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq))))
						fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, EachYearMeadowOrganicIntakeFreq);

					else
						if ((bNFOrganicExists && ((previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
						    || (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))))
							|| ((bBRETOrganicExists) && ((previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))
						    || (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq)))))
							fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, OneYearTwoMeadowOrganicIntakeFreq);

						else
							if ((bNFOrganicExists && ((previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
							    || (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))))
								|| ((bBRETOrganicExists) && ((previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))
							    || (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq)))))
								fertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId = _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.MeadowOrganicIntakeFreq);
				
			}						
			else if ((fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
				|| (fertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE))
			{
				// BRET to BRET: a non-empty previous BRET id is copied as it stands.
				if ((previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.BRET)
					|| (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode == FertiMethodCode.HNORMANDIE))
				{
					if (!GuidHelper.IsNullOrEmpty(previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId))
					{
						fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId;
						// The return stops control from falling into the mapping below, where the
						// else branch could replace the copied value with one derived from the
						// previous plot's N id.
						return;
					}
				}

				// Meadow to BRET: NOGRAZING and the meadow default give the BRET default,
				// GRAZING1YEAROF2 gives EVERY2YEARS, and GRAZINGEACHYEAR gives EVERYYEARS.
				if (previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
				{
					if ((previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, NeverMeadowOrganicIntakeFreq))
						|| (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.MeadowOrganicIntakeFreq)))
						fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataDefaultId(FertiListDataKind.GBRETBRETOrganicIntakeFreq));

					else if (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, OneYearTwoMeadowOrganicIntakeFreq))
						fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq));

					else if (previousFertiPlot.FertiPlotDescription.MeadowOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.MeadowOrganicIntakeFreq, EachYearMeadowOrganicIntakeFreq))
						fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq));
				}
				else
				{
					// Reached for a previous plot that is not F_X_CAUPrairie. This covers both an
					// N-list plot and a BRET or HNORMANDIE plot whose BRET id was empty.
					if(previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_CAUPrairie
						|| previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.BRET
						|| previousFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode != FertiMethodCode.HNORMANDIE)
					{
						// A previous BRET id of NEVER clears the current BRET id. The N-based
						// mapping below runs afterwards and can still set a value.
						if (previousFertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, NeverOrganicIntakeFreq))
						{
							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = null;
						}

						// Each N code is copied to the BRET entry with the same code. For example,
						// an N id of EVERY5TO10YEARS gives the BRET entry EVERY5TO10YEARS; an
						// unmatched N id leaves the BRET id as it was.
						if (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryYearOrganicIntakeFreq))

							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryYearOrganicIntakeFreq));

						else if (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq))

							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoToThreeYearOrganicIntakeFreq));

						else if (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq))

							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryTwoYearOrganicIntakeFreq));

						else if (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq))

							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryThreeToFourYearOrganicIntakeFreq));

						else if (previousFertiPlot.FertiPlotDescription.NFOrganicIntakeFreqId == _fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.NOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq))

							fertiPlot.FertiPlotDescription.BRETOrganicIntakeFreqId = new Guid?(_fertiListDataHelperService.GetFertiListDataId(FertiListDataKind.GBRETBRETOrganicIntakeFreq, EveryFiveToTenYearOrganicIntakeFreq));
					}
				}
			}
		}
		#endregion

		#region "Fonctions pour l'onglet GBRET"

		/// <summary>
		/// Retourne le code et l'id du datafile de Age de l'herbe correspondant à l'âge passé en paramètre
		/// </summary>
		/// <param name="fertiGroupValue">Age de l'herbe</param>
		/// <param name="fertiListDataKind">GrasslandAge ou PreviousPlGrasslandAge</param>
		/// <returns>Code et valeur du datafile de Age de l'herbe</returns>
		public FertiEngineDataValue GetGBRETPastureAge(decimal fertiGroupValue, FertiListDataKind fertiListDataKind)
		{
			// An age of zero yields no entry at all, so the caller gets null rather than an id.
			if (fertiGroupValue == decimal.Zero)
				return null;

			// This initial value is always overwritten by one of the branches below.
			string pastureAgeValue = string.Empty;

			// The bands are lower-bounded and checked in order: below 2, 2 to under 4, 4 to under
			// 6, 6 up to and including 10, and above 10. For example, 1.5 gives MORE6MONTHS, 4
			// gives MORE4YEARS, 10 gives MORE6YEARS and 10.5 gives MORE10YEARS. Negative ages pass
			// the zero test and fall into the first band.
			if (fertiGroupValue < 2)
				pastureAgeValue = "MORE6MONTHS";
			else if (fertiGroupValue < 4)
				pastureAgeValue = "MORE2YEARS";
			else if (fertiGroupValue < 6)
				pastureAgeValue = "MORE4YEARS";
			else if (fertiGroupValue <= 10)
				pastureAgeValue = "MORE6YEARS";
			else
				pastureAgeValue = "MORE10YEARS";


			// The code string is the same whatever kind is passed; only the Id changes, because it
			// is looked up in the list named by fertiListDataKind.
			return new FertiEngineDataValue
						{ Value = pastureAgeValue, Id = _fertiListDataHelperService.GetFertiListDataId(fertiListDataKind, pastureAgeValue) };
		}

		#endregion

		#endregion	

		#region "18874 - [MERCURIALE] [GBRET] [Chantier] 25093 - Utiliser pour le calcul du GBRET le type/forme de culture, en relation avec le code europe"		
		/// <summary>
		/// Renvoi le BusinessResult représentant l'Id du FertiCrop associé à un CropId.
		/// </summary>
		public static BusinessResult<Guid> GetFertiCropId(Guid? cropId)
		{
			// For a null or empty crop id, the fresh result is returned without any database
			// lookup.
			BusinessResult<Guid> result = new BusinessResult<Guid>();
			if ( GuidHelper.IsNullOrEmpty(cropId) )
				return result;

			// The data access call reports into its own BusinessResult, which is then merged into
			// the typed result so its outcome reaches the caller alongside the value.
			BusinessResult businessResult = new BusinessResult();
			// A new FertiDalService is created on each call.
			result.Value = (new FertiDalService()).GetFertiCropId(cropId.Value, null, businessResult);
			result.Merge( businessResult );

			return result;
		}

		/// <summary>
		/// Renvoi le BusinessResult représentant les DPRT_CODE associés à des Id villes.
		/// </summary>
		/// <param name="cityIdStrs">Liste des ids des villes</param>
		/// <param name="connect">Connecteur</param>
		public static BusinessResult<Dictionary<string, string>> GetDprtCodes(HashSet<string> cityIdStrs, Connect connect = null)
		{
			// Null or empty input returns this empty result. For any other input, the result comes
			// straight from GetLocationCodes.
			BusinessResult<Dictionary<string, string>> result = new BusinessResult<Dictionary<string, string>>();
			if ( Lanlavik.Data.EnumerableHelper.IsNullOrEmpty( cityIdStrs ) )
				return result;

			HashSet<Guid> cityIds = new HashSet<Guid>();
			// Each string is first tried with Guid.Parse only so that a badly formatted id is
			// recorded as a trace event carrying that id.
			foreach(string cityId in cityIdStrs)
			{
				try
				{
					Guid.Parse(cityId);
				}
				catch(Exception)
				{
					var parameters = new TraceEventParameters();
					parameters.SetProperty("CityId", cityId);
					Trace.TrackEvent("PV.FertiHelperService.GetDprtCodes - FormatException", parameters);
				}
				// The id added to the set is built separately with new Guid from the same string.
				// The HashSet drops duplicates, so two strings naming the same id produce one
				// lookup key.
				cityIds.Add(new Guid(cityId));
			}

			// The caller's connect is passed through unchanged; when omitted it is null.
			return LoadLocationService.GetLocationCodes(cityIds, connect);
		}

		/// <summary>
		/// Renvoi le BusinessResult représentant le DPRT_CODE associé à un Id ville.
		/// </summary>
		/// <param name="cityIdStr">Id de la ville dont on souhaite obtenir le code département</param>
		public static BusinessResult<string> GetDprtCode(string cityIdStr)
		{
			// A null or empty id returns the empty result without a lookup.
			BusinessResult<string> result = new BusinessResult<string>();
			if ( string.IsNullOrEmpty( cityIdStr ) )
				return result;

			// Reuses the multi-city lookup with a one-element set, without passing a connector.
			BusinessResult<Dictionary<string, string>> businessResult = FertiHelperService.GetDprtCodes(new HashSet<string>() { cityIdStr });
			result.Merge( businessResult );
			// Only when the lookup returned entries is the value of the first entry taken as the
			// department code; otherwise Value stays unset while the merged messages are still
			// kept.
			if ( Lanlavik.Data.EnumerableHelper.IsNotNullOrEmpty( businessResult.Value ) )
				result.Value = businessResult.Value.First().Value;
			return result;
		}
		#endregion

		/// <summary>
		/// Built once, when the type's static initializer runs: the data values of the three
		/// organic supply kinds are parsed as integers with the invariant culture. int.Parse throws
		/// if a data value is not an integer, and since this runs during static initialization,
		/// that failure appears the first time the type is used.
		/// </summary>
		public static List<int> OrganicSupplyKindIds { get; } =
			new List<int> { int.Parse(EnumHelper.GetDataValue(SupplyKinds.SecondaryOrganicSupply), CultureInfo.InvariantCulture), int.Parse(EnumHelper.GetDataValue(SupplyKinds.PrimaryOrganicSupply), CultureInfo.InvariantCulture), int.Parse(EnumHelper.GetDataValue(SupplyKinds.OrganicNSupply), CultureInfo.InvariantCulture) };
	}
}
