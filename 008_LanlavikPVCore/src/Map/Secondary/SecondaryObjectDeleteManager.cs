using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Secondary.InputSecondaryObject;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Map.Secondary
{
	/// <summary>
	/// Gestionnaire adapté à la suppression des objets SecondaryObjectView.
	/// </summary>
	public class SecondaryObjectDeleteManager : EntityDeleteManager<SecondaryObject, SecondaryObjectView, Guid>
	{
		/// <summary>
		/// Niveau de droit utilisé pour la suppression.
		/// </summary>
		private RightLinkLevel _level;

		/// <summary>
		/// Initialise une nouvelle instance de la classe SecondaryObjectDeleteManager.
		/// </summary>
		/// <param name="module"> Le module. </param>
		/// <param name="level"> Niveau auquel il est possible de faire la suppression à partir du module. </param>
		public SecondaryObjectDeleteManager(UIListModule<SecondaryObject, SecondaryObjectView> module, RightLinkLevel level) :
			base(module)
		{
			DeleteMessagesPath = "Core.Map.Secondary";
			_level = level;
		}

		/// <summary>
		/// Initialise une nouvelle instance de la classe SecondaryObjectDeleteManager.
		/// </summary>
		/// <param name="selectedItems"> Liste des objets à supprimer. </param>
		/// <param name="level"> Niveau auquel il est possible de faire la suppression à partir du module. </param>
		public SecondaryObjectDeleteManager(ReadOnlyCollection<SecondaryObjectView> selectedItems, RightLinkLevel level) :
			base(selectedItems)
		{
			DeleteMessagesPath = "Core.Map.Secondary";
			_level = level;
		}

		/// <summary>
		/// Supprime les entités dont les clés sont passées en paramètre.
		/// </summary>
		/// <param name="ids">Les clés des entités à supprimer.</param>
		/// <param name="businessResult">Le résultat de la suppression.</param>
		protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			List<Guid> idsToDelete;
			int NbSuppressionMax = 500;
			int count = ids.Count;
			Wait progressbar = new Wait();
			int nbSuppression = 0;
			progressbar.Start(WaitOptions.Position, ids.Count, ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.SuppressObjectTitle", ids.Count), ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.SuppressObjectStatus", nbSuppression));
			try
			{
				// Deletes in batches of at most 500 and shrinks the caller's list as it goes, so
				// the list is empty on return. For example, 1200 ids give batches of 500, 500 and
				// 200.
				while (ids.Count > 0)
				{
					if (ids.Count > NbSuppressionMax)
					{
						idsToDelete = ids.GetRange(0, NbSuppressionMax);
					}
					else
					{
						// The last batch reuses the list itself; line 80 copies it into a new set
						// before the list is replaced.
						idsToDelete = ids;
					}
					SecondaryObjectFilter secondaryObjectFilter = new SecondaryObjectFilter();
					secondaryObjectFilter.SheetRightLinkLevel = _level;
					secondaryObjectFilter.Ids = new HashSet<Guid>(idsToDelete);
					secondaryObjectFilter.RespectThreshold = false;
					// Results from every batch are merged into one, so errors from earlier batches
					// are kept.
					businessResult.Merge(ServiceModel.ServiceProviderHelper<IInputSecondaryObjectService>.Instance.Delete(secondaryObjectFilter));
					if (progressbar.CheckCancel())
					{
						// Cancelling takes effect only after the current batch is already deleted.
						// The emptied list then takes the else branch below, which ends the loop.
						ids = new List<Guid>();
					}
					progressbar.Status = ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.SuppressObjectStatus", nbSuppression);
					nbSuppression = nbSuppression + NbSuppressionMax;
					// The position advances only while it stays below the total. With 1200 ids it
					// moves to 500 and 1000, and the 1500 step is skipped.
					if (nbSuppression < count)
					{
						progressbar.Position = nbSuppression;
					}
					if (ids.Count > NbSuppressionMax)
					{
						ids.RemoveRange(0, NbSuppressionMax);
					}
					else
					{
						ids = new List<Guid>();
					}
				}
			}
			finally
			{
				// The progress window is closed even when a service call throws.
				progressbar.Stop();
			}
		}

		/// <summary>
		/// Obtient le nom d'une entité pour l'affichage.
		/// </summary>
		/// <param name="view">L'entité.</param>
		/// <returns>La chaîne contenant le nom de l'entité.</returns>
		protected override string GetName(SecondaryObjectView view)
		{
			// Null and empty names both fall back to the generic label.
			if (!view.Name.IsNullOrEmpty())
			{
				return view.Name;
			}

			return ApplicationResources.Instance.GetString("Core.Map.Secondary.Message.SecondaryObjectWithoutName");
		}
	}
}
