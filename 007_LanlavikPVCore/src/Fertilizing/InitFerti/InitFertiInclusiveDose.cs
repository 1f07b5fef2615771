/*
 * Clears the InclusiveDoseBeforeIntakeCrop value on a plot's per-element results, resetting only
 * the elements requested through InitFertiPlotParams.ElementsToInitialize. Execute runs six
 * element steps; each one checks its own flag and writes null into the matching result under
 * FertiPlotDescription. Elements whose flag is absent keep whatever value they already held.
 */
using Lanlavik.PV.Common.Fertilizing;


namespace Lanlavik.PV.Core.Fertilizing.InitFerti
{
	public class InitFertiInclusiveDose
	{
		
		/// <summary>
		/// The constructor is protected and the class holds no state, so callers use the static
		/// Execute directly.
		/// </summary>
		protected InitFertiInclusiveDose()
		{
		}
		
		/*
		Some plot properties need to be initialized prior to the calculation of results.
        */
		public static void Execute(FertiPlot fertiPlot, InitFertiPlotParams initFertiPlotParams)
		{
            // The six steps write to separate result objects, so their order does not change the
            // outcome, and combining several FertiElements flags resets each of those elements in
            // one call.
            InitForN(fertiPlot, initFertiPlotParams);
			InitForP(fertiPlot, initFertiPlotParams);
			InitForK(fertiPlot, initFertiPlotParams);
			InitForCa(fertiPlot, initFertiPlotParams);
			InitForMg(fertiPlot, initFertiPlotParams);
			InitForS(fertiPlot, initFertiPlotParams);
		}
		
		private static void InitForN(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.N))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = null;
		}

		private static void InitForP(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.P))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop = null;
		}

		private static void InitForK(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.K))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop = null;
		}
		
		private static void InitForMg(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.Mg))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = null;
		}
		
		private static void InitForS(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.S))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = null;
		}
		
		private static void InitForCa(FertiPlot fertiPlot, InitFertiPlotParams initParams)
		{
            // Calcium is keyed on the CaO flag and written to the CaO result.
            if (!initParams.ElementsToInitialize.HasFlag(FertiElements.CaO))
				return;

            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = null;
		}
	}
}
