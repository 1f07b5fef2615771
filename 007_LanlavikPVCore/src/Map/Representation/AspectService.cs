namespace Lanlavik.PV.Core.Map.Representation
{
	using System;
	using System.Collections.Generic;

	using Lanlavik.PV.Common.Map.Representation;

	using Lanlavik.Data;
	using Lanlavik.Data.Internal;
	using Lanlavik.ServiceModel;

    /// <summary>
    /// Each call returns its outcome through an out BusinessResult rather than by throwing, so
    /// callers must inspect it after every call.
    /// </summary>
    public class AspectService : ServiceBase, IAspectService
	{
		/// <summary>
		/// Ajout des aspects.
		/// </summary>
		/// <param name="aspects">Aspects de représentation.</param>
		/// <param name="businessResult">BusinessResult.</param>
		public void AddAspects(AspectCollection aspects, out BusinessResult businessResult)
		{
			// Unlike the other operations, the result object comes from the data layer here
			// instead of being created first.
			AspectDalService aspectDalService = new AspectDalService();
			businessResult = aspectDalService.AddAspects(aspects, null);
		}

		/// <summary>
		/// Met à jour les aspects.
		/// </summary>
		/// <param name="aspects">Aspects de représentation.</param>
		/// <param name="businessResult">BusinessResult.</param>
		public void UpdateAspects(AspectCollection aspects, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			AspectDalService aspectDalService = new AspectDalService();
			// The update runs with isTest set to true and no connection, so each call opens its
			// own data access rather than joining a caller's transaction.
			aspectDalService.UpdateAspects(true, aspects, null, businessResult);
		}

		/// <summary>
		/// Supprime des aspects.
		/// </summary>
		/// <param name="aspectIds">Liste des ids des aspects à supprimer.</param>
		/// <param name="businessResult">BusinessResult.</param>
		public void DeleteAspects(List<Guid> aspectIds, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Deletion goes through a static data-layer call, so no data-layer instance is needed
			// here.
			AspectDalService.DeleteAspects(aspectIds, null, businessResult);
		}

		/// <summary>
		/// Charge des aspects.
		/// </summary>
		/// <param name="aspectIds">Liste des ids des aspects à charger</param>
		/// <param name="businessResult">BusinessResult.</param>
		public AspectCollection LoadAspects(List<Guid> aspectIds, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Errors from the load are reported in businessResult; the returned collection should
			// be used only once it signals success.
			return new AspectDalService().LoadAspects(null, aspectIds, businessResult);
		}

		/// <summary>
		/// Récupère l'id de l'aspect par défaut selon l'id de la variable de thématique souhaitée.
		/// </summary>
		/// <param name="themeVariableId">Id de la variable de thématique.</param>
		/// <param name="businessResult">BusinessResult.</param>
		/// <returns>Id de l'aspect.</returns>
		public Guid GetDefaultAspectId(Guid themeVariableId, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			// Called with no connection, so the lookup runs outside any caller transaction.
			return AspectDalService.GetDefaultAspectId(null, themeVariableId, businessResult);
		}

		/// <summary>
		/// Duplique la specification OBK pour les aspects.
		/// </summary>
		/// <param name="businessResult">BusinessResult.</param>
		public void DuplicateAspectsObjectBusinessKind(out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();

			var dalSvc = new AspectDalService();
			// Takes no input; the data layer decides what is duplicated.
			dalSvc.DuplicateObjectBusinessKind(null, businessResult);
		}
	}
}
