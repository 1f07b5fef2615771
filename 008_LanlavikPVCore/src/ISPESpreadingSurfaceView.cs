using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core
{
	/// <summary>
	/// SpreadingSurface is nullable and settable, while ExcludedSurface is read-only.
	/// RefreshSpreadingSurface changes the surface only in automatic calculation mode.
	/// </summary>
	public interface ISPESpreadingSurfaceView : IEditableObject
	{
		/// <summary>
		/// Identifiant du type d'épandage
		/// </summary>
		Guid SPEKindId { get; }

		/// <summary>
		/// Surface de l'épandage expertisé (cf. Plot.SpreadingSurface)
		/// </summary>
		Decimal? SpreadingSurface { get; set; }

		/// <summary>
		/// Surface exclue de l'épandage expertisé (cf. Plot.ExcludedSurface)
		/// </summary>
		Decimal ExcludedSurface { get; }

		/// <summary>
		/// Mode de calcul de la SPE : Normal ou Auto (cf. Plot.IsSurfaceCalculated)
		/// </summary>
		SpeCalculationOrigin IsSurfaceCalculated { get; set; }

		/// <summary>
		/// Rafraichit la SPE avec les données de la parcelle si le mode est 'Auto' sinon ne fait rien.
		/// </summary>
		void RefreshSpreadingSurface();
	}
}
