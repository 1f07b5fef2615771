using System.Globalization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Classe de gestion de la synchro pour la classe de gestion Plot.
	/// </summary>
	public class SyncPlotRuleService : SyncRuleService<Common.Parcels.Plot.Plot, SyncPlotMessageParameters>
	{
		/// <summary>
		/// Récupérer le message de synchronisation.
		/// </summary>
		/// <param name="entity">Entité.</param>
		/// <param name="syncMessageParameters">Paramètres du message qui dépend du message en cours.</param>
		/// <param name="connect">Connexion.</param>
		/// <param name="businessResult">Résultat métier.</param>
		/// <returns>Le texte du message.</returns>
		protected override string GetSyncMessage(Common.Parcels.Plot.Plot entity, SyncPlotMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
		{
			string message = string.Empty;
			string searchKey = string.Empty;
			LookupFarm lookupFarm = null;
			LookupHarvestYear lookupHarvestYear = null;
			object[] formatParms = null;

			// The resource text holds the placeholders; formatParms below must match its count and
			// order for each error kind.
			message = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);

			// Rechercher le nom de l'exploitation.
			lookupFarm = LoadThirdService.GetFarm(entity.PlotDescription.FarmId, GetLookupCache<LookupFarm>(), connect, businessResult);
			// Rechercher l'année de récolte.
			lookupHarvestYear = LoadListService.GetHarvestYear(entity.PlotDescription.HarvestYearId, GetLookupCache<LookupHarvestYear>(), connect, businessResult);
			// Deleted-duplicate kinds take six arguments: farm, year, plot name, the old value
			// twice, then the key that matched.
			if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotCode
				|| syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotExternalId
				|| syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotTraceabilityCode
			)
			{
				if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotCode)
				{
					// The key shown follows the error kind: EDI code, external id or traceability
					// code.
					searchKey = entity.PlotDescription.EDICode;
				}
				else if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotExternalId)
				{
					searchKey = entity.PlotDescription.ExternalId;
				}
				else if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedExistingPlotTraceabilityCode)
				{
					searchKey = entity.PlotDescription.TraceabilityCode;
				}
				// Farm or year may be missing, so null-conditional access leaves those slots empty
				// instead of throwing.
				formatParms = new object[] { lookupFarm?.Name, lookupHarvestYear?.YearId, entity.PlotDescription.Name, syncMessageParameters.OldValue, syncMessageParameters.OldValue, searchKey };
			}
			else if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.DeletedMainPlot ||
				syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted ||
				syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.UsedPlot ||
				syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.UsedOtherCreditCostPlot ||
				syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.InvalidPacAssociatedPlot ||
				syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.PlotRef.InvalidSoilKindPlot)
			{
				// With both lookups found the message gets farm, year and plot name; if one is
				// missing that slot is left empty and the others keep their place.
				if (lookupFarm != null && lookupHarvestYear != null)
				{
					formatParms = new object[] { lookupFarm.Name, lookupHarvestYear.YearId, entity.PlotDescription.Name };
				}
				else if (lookupFarm == null)
				{
					// A missing farm leaves its slot empty; a missing year then becomes an empty string.
					formatParms = new object[] { string.Empty, lookupHarvestYear == null ? string.Empty : lookupHarvestYear.YearId.ToString(CultureInfo.InvariantCulture), entity.PlotDescription.Name };
				}
				else
				{
					formatParms = new object[] { lookupFarm.Name, string.Empty, entity.PlotDescription.Name };
				}
			}
			else if (syncMessageParameters.ErrorKind == Data.BusinessErrorKindsPV.Sync.CommonRef.DeletedModified)
			{
				// This kind puts the plot name first, then year and farm, so it uses a different
				// resource layout.
				formatParms = new object[] { entity.PlotDescription.Name, lookupHarvestYear?.YearId, lookupFarm?.Name };
			}

			// For an error kind not listed above formatParms stays null and the text is formatted
			// with no arguments.
			message = string.Format(CultureInfo.CurrentCulture, message, formatParms ?? new object[0]);
			return message;
		}

	}
}
