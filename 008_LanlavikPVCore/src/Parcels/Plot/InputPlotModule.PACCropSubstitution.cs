#region Usings declarations

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Engine.Diagnosis;

#endregion Usings declarations

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
		#region Events

		private static void LoadObjectiveYieldCalculatorCommandProperty_Execute(object sender,
		                                                                        ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			InputPlot.PlotView view = e.EntityView.CurrentItems.CurrentItem;

			// Si l'historique des rendements n'existe pas
			// On recharge la parcelle à la volée, pour avoir tous
			// les niveaux d'info nécessaires
			if (view.PlotCrop.YieldHistory == null)
			{
				// Chargement lazy de l'historique des rendements
				int totalPlots;
				// The plot is loaded by its own id, with crop information included, so its yield
				// history can be attached to the view.
				PlotFilter plotFilter = new PlotFilter() { LoadingLevel = LoadingLevel.Standard, Ids = new HashSet<Guid> { view.Id } };
				BusinessResult<PlotCollection> plotBr = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(plotFilter,
				                                                                                                    PlotInfoLevels.PlotCrop |
				                                                                                                    PlotInfoLevels.PlotCropInformations,
				                                                                                                    out totalPlots);

				// When the load fails or returns nothing, the calculator is not opened, because
				// the yield history used below would still be null.
				if (!e.EntityView.CheckBusinessResult(plotBr) || plotBr.Value.IsNullOrEmpty())
				{
					return;
				}

				Lanlavik.PV.Common.Parcels.Plot.Plot plot = plotBr.Value.First();
				// The value is set without starting an edit, so fetching the history does not mark
				// the plot as modified.
				view.PlotCrop.SetValueWithoutEdit(InputPlot.PlotCropView.YieldHistoryProperty, plot.PlotCrop.YieldHistory);
			}

			// Affectation des paramètres
			ParamObjectiveYieldCalculator pop = new ParamObjectiveYieldCalculator()
			{
				SelectionMode = SelectionMode.Individual,
				CurrentHarvestYearId = e.EntityView.CurrentHarvestYearId,
				PlotYieldHistory = view.PlotCrop.YieldHistory.UpdatingEntity.DeepCopy(),
				CropId = view.PlotCrop.CropId,
				FarmIds = new HashSet<Guid>() { view.PlotDescription.FarmId }
			};

			if (view.PlotCrop.YieldUnitId.HasValue)
			{
				pop.YieldUnitId = view.PlotCrop.YieldUnitId.Value;
			}

			// The calculator works on a deep copy of the history, so cancelling the dialog leaves
			// the plot untouched. Values are copied back only when the user answers Yes.
			if (UIFormProxy<ObjectiveYieldCalculatorFormProxy>.Instance.ShowDialog(false, pop) == DialogResult.Yes)
			{
				// Gestion de l'edition
				InputPlot.PlotYieldHistoryView phistory = view.PlotCrop.YieldHistory;
				// An edit is opened only if one is not already running, so edits in progress are
				// not restarted.
				if (!phistory.IsEditing)
				{
					phistory.BeginEdit();
				}
				phistory.YieldMinusSix = pop.PlotYieldHistory.YieldMinusSix;
				phistory.YieldMinusFive = pop.PlotYieldHistory.YieldMinusFive;
				phistory.YieldMinusFour = pop.PlotYieldHistory.YieldMinusFour;
				phistory.YieldMinusThree = pop.PlotYieldHistory.YieldMinusThree;
				phistory.YieldMinusTwo = pop.PlotYieldHistory.YieldMinusTwo;
				phistory.YieldMinusOne = pop.PlotYieldHistory.YieldMinusOne;

				// Mise a jour de l'objectif de rendement uniquement si on a calculé un résultat
				if (!view.PlotCrop.IsEditing)
				{
					view.PlotCrop.BeginEdit();
				}
				view.PlotCrop.ObjectiveYield = pop.ObjectiveYield;
			}
		}

		private static void LoadObjectiveYieldCalculatorCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
		{
			if (e.EntityView.CurrentItems.CurrentItem != null)
			{
				// The calculator needs a plot that is already saved, because the lazy load above
				// queries it by id.
				e.CanExecute = !e.EntityView.CurrentItems.CurrentItem.IsAdding;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		#region PAC

		[DependOn("CurrentItems.CurrentItem.PlotCrop.PVPlotKindId")]
		[DependOn("CurrentItems.CurrentPosition")]
		[DependOn("CurrentItems.CurrentItem.IsAdding")]
		public DelegateCommand PACCropSubstitutionCommand { get; private set; }

		/// <summary>
		/// Enabled only when some plot qualifies for substitution and the current item exists and
		/// is not a new, unsaved one. The DependOn attributes re-evaluate this when the plot kind,
		/// the position or the adding state changes.
		/// </summary>
		private bool PACCropSubstitutionCanExecute(object parameter)
		{
			if (PACCropSubstitutionPlotViews().Any())
			{
				// le processus n'est actif que si on est pas en ajout
				if (this.CurrentItems?.CurrentItem != null && !this.CurrentItems.CurrentItem.IsAdding)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// On sauvegarde les modifs en cours && les plots concernés :
		/// - On boucle pour tous les plots que l'on a modifié
		/// - On vérifie bien qu'il n'est pas encours d'edition
		/// - On le sauvegarde
		/// - On lance une requete envoyant au serveur une liste d'ID pour lesquelles il faut modifier la culture
		/// - On remerge
		/// - On recharge le Map si on est en mode Map
		/// On applique le changement de culture à tous les plots sélectionnés
		/// </summary>
		private void PACCropSubstitutionCommandProperty_Execute(object parameter)
		{
			// Récupération des parcelles de la sélection ayant un PAC
			IEnumerable<InputPlot.PlotView> mainPlotViews = PACCropSubstitutionPlotViews();

			// Variable indiquant la réussite d'une opération (pour chaque opération elle est surchargée par le résultat de l'appel au service)
			BusinessResult br = new BusinessResult();

			// Nombre de plot à traiter
			int numberOfPlots = mainPlotViews.Count();

			// Taille d'un lot de parcelles à traiter (on en traite 50 max par service)
			int maxSizeOfPlotBatch = 50;

			// Liste des entités à envoyer au serveur
			PlotCollection plotsToSend = new PlotCollection(mainPlotViews.Select(x => x.Entity));

			bool needToCallObjectiveYieldsCalculation = false;

			// The selected ids are captured before the save and the reload, so the same plots can
			// be selected again afterwards by RefreshSelectedViews.
			List<Guid> selectedPlotsId = CurrentItems.SelectedItems.Select(item => item.Id).ToList();

			// Building the message also saves pending edits. A null return means the save failed,
			// and so does an empty message when no plot qualifies; in both cases nothing is sent.
			string message = this.PACCropSubstitutionMessage(mainPlotViews);

			if (!string.IsNullOrEmpty(message))
			{
				// Avertir du traitement réalisé
				if (DialogBox.ShowMessage(message, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					Hourglass.StartWait();
					try
					{
						// Si la colonne actuelle est le Rendement visé, et que c'est un rendement enregistré
						// S'il y a une substitution sur le rendement PAC, il faut relancer le calcul
						if (CurrentDiagnosisCategory == DiagnosisCategory.YieldDiagnosis
						    && CurrentDiagnosis == DiagnosisKind.YieldPlanned_Computed)
						{
							// The planned-yield diagnosis is noted here, before the column is
							// cleared, because ClearDiagnosisColumn would otherwise lose which
							// diagnosis was on screen.
							needToCallObjectiveYieldsCalculation = true;
						}

						//Dans l'affichage on supprime la colonne du diagnostique, pour ne pas au calcul caculer les incohérences sur les figurés de logo.
						this.ClearDiagnosisColumn();

						// Each pass sends at most 50 plots. The batch size is shrunk to what is
						// left, so 120 plots go as 50, 50, then 20. GetRange never runs past the
						// end of the list.
						while (plotsToSend.Any())
						{
							if (maxSizeOfPlotBatch > numberOfPlots)
							{
								maxSizeOfPlotBatch = numberOfPlots;
							}

							numberOfPlots -= maxSizeOfPlotBatch;
							// br is overwritten on every pass, so only the result of the last
							// batch reaches the check below. Earlier batches are not checked for
							// failure.
							br = ServiceProviderHelper<IInputPlotService>.Instance.PACCropSubstition(new PlotCollection(plotsToSend.GetRange(0, maxSizeOfPlotBatch)));

							// on supprime les 50 premiers éléments de la liste
							plotsToSend.RemoveRange(0, maxSizeOfPlotBatch);
						}

						// The reload, the label refresh, the new yield diagnosis and the restored
						// selection all happen only when the last batch call succeeded.
						if (CheckBusinessResult(br))
						{
							// Refresh plots
							this.ReloadPlots(new HashSet<Guid>(mainPlotViews.Select(x => x.Id)), null);
							if (IsMapMode)
							{
								RefreshLabels();
							}

							// Relancer le résultat si nécessité
							if (needToCallObjectiveYieldsCalculation)
							{
								// Changer le mode de la colonne du diagnostique
								CurrentDiagnosisCategory = DiagnosisCategory.YieldDiagnosis;

								// Calculer le rendement visé à nouveau.
								RunDiagnosis(DiagnosisContext.Assolement, DiagnosisKind.YieldPlanned_Computed, null);

							}

							//Garder sélectionnées les parcelles sélectionnées avant le recalcul.
							RefreshSelectedViews(selectedPlotsId);
						}
					}
					finally
					{
						Hourglass.StopWait();
					}

				}
			}
		}



		/// <summary>
		/// Only sets IsSelected to true. Items not in selectedIds are left as they are.
		/// </summary>
		private void RefreshSelectedViews(IEnumerable<Guid> selectedIds)
		{
			foreach (var plotView in CurrentItems)
			{
				if (selectedIds.Contains(plotView.Id))
				{
					plotView.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Returns a confirmation text whose form depends on the count: one plot names the plot and
		/// its declared crop, 2 to 5 plots list each one, and 6 or more give only the count. Zero
		/// plots give an empty string.
		/// </summary>
		public string PACCropSubstitutionMessage(IEnumerable<InputPlot.PlotView> mainPlotViews)
		{
			// Message à afficher
			string message = string.Empty;
			string cropPACName = string.Empty;

			// Compter le nombre de parcelles lignées
			int plotCountPac = mainPlotViews.Count();

			// Sauvegarder les eventuelles modifications de l'utilisateur
			if (!this.Manager.SaveExecutedDefault(this))
			{
				return null;
			}

			// si une parcelle sélectionnée
			if (plotCountPac == 1)
			{
				// Si une seule parcelle lignée
				InputPlot.PlotView plotView = mainPlotViews.First();

				// Si la parcelle lignée a un PacId mais que l'assoc PAC-Crop correspondante n'a pas été sélectionnée
				if (plotView.PlotPAC?.PACCrop == null)
				{
					cropPACName = string.Empty;
				}
				else
				{
					// dans le cas contraire, la parcelle sélectionnée a bien un PacId et une assoc PAC-Crop associée
					cropPACName = plotView.PlotPAC.PACCrop.Name;
				}

				// Afficher un message de confirmation de remplacement d'une unique culture
				message = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmUpdatePlotCropWith1CropPAC",
								plotView.PlotDescription.Name,
								cropPACName);
			}
			else if (plotCountPac >= 2 && plotCountPac <= 5) // si 2 à 5 parcelles sélectionnées
			{
				// Si 2 à 5 parcelles lignées
				message = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmUpdatePlotCropWith2To5CropPAC");

				foreach (InputPlot.PlotView plotView in mainPlotViews)
				{
					if (plotView.PlotPAC?.PACCrop == null)
					{
						cropPACName = string.Empty;
					}
					else
					{
						cropPACName = plotView.PlotPAC.PACCrop.Name;
					}
					message += ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmUpdatePlotCropWith2To5CropPACList",
									Environment.NewLine,
									plotView.PlotDescription.Name,
									cropPACName);
				}
			}
			else if (plotCountPac >= 6) // si plus de 5 parcelles sélectionnées
			{
				// Si 6 parcelles ou plus
				message = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ConfirmUpdatePlotCropWithUpTo5CropPAC", plotCountPac);
			}

			return message;
		}
		#endregion


		/// <summary>
		/// Gets GetCorrectedRemainsInfoCommand command.
		/// </summary>
		public ViewCommand GetCorrectedRemainsInfoCommand
		{
			get
			{
				return GetValue<ViewCommand>(GetCorrectedRemainsInfoCommandProperty);
			}
		}

		private static void GetCorrectedRemainsInfoCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.CorrectedRemainsInfo"), MessageBoxButton.OK);
		}

		#region FilterByDateCommand

		/// <summary>
		/// Gets FilterByDateCommand command.
		/// </summary>
		public ViewCommand FilterByDateCommand
		{
			get
			{
				return GetValue<ViewCommand>(FilterByDateCommandProperty);
			}
		}

		private static void FilterByDateCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			e.EntityView.FilterByDateButtonRightType = RightType.Full;
			// With no date in either place there is nothing to change. With equal dates, compared
			// to the day, the reload is skipped.
			if (!e.EntityView.FilterDate.HasValue && !e.EntityView.PlotFilter.PlotFilterSettings.FilterDate.HasValue)
			{
				return;
			}

			//Compare les valeurs actuels avec les nouvelles
			if (e.EntityView.FilterDate.HasValue && e.EntityView.PlotFilter.PlotFilterSettings.FilterDate.HasValue)
			{
				if (e.EntityView.FilterDate.Value.IsEqualTo(e.EntityView.PlotFilter.PlotFilterSettings.FilterDate.Value, DateComparisonType.Day))
				{
					return;
				}
			}

			// This cast assumes the business filter module is a PlotBusinessFilterModule. Any
			// other type yields null here.
			PlotBusinessFilterModule plotFilter = e.EntityView.BusinessFilterModule as PlotBusinessFilterModule;
			plotFilter.CurrentItem.PlotFilterSettings.BeginEdit();
			plotFilter.CurrentItem.PlotFilterSettings.FilterDate = e.EntityView.FilterDate;
			plotFilter.EndEdit();

			// Si le filtre par défaut est en cours de modification, on le valide avant de recharger les données
			if (e.EntityView.DefaultFilterModule.CurrentItem.IsEditing)
			{
				e.EntityView.DefaultFilterModule.CurrentItem.EndEdit();
				Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => e.EntityView.RefreshData(isForceFilter: true, isForceReload: true)));
			}
			else
			{
				e.EntityView.RefreshData(isForceFilter: true, isForceReload: true);
			}

			//Trace des informations
			Lanlavik.Diagnostics.Tracing.TraceEventParameters traceParameter = new Lanlavik.Diagnostics.Tracing.TraceEventParameters();
			// The trace records whether the date was set or cleared.
			traceParameter.SetProperty("Comment", e.EntityView.FilterDate.HasValue ? "Valeur modifiée" : "Valeur supprimée");
			Lanlavik.Diagnostics.Trace.TrackEvent("Assolement_FiltreDate_Ruban", traceParameter);
		}

		#endregion FilterByDateCommand

		#region ExportProphylCommand

		/// <summary>
		/// Gets ExportProphylCommand command.
		/// </summary>
		public ViewCommand ExportProphylCommand
		{
			get
			{
				return GetValue<ViewCommand>(ExportProphylCommandProperty);
			}
		}

		private static void ExportProphylCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			using (var prophylForm = new Prophyl.ExportProphylForm())
			{
				if (prophylForm.ExtendedShowDialog() != DialogResult.Yes)
				{
					return;
				}

				// The export runs only after the dialog returns Yes. The form is disposed
				// afterwards.
				e.EntityView.ExportProphyl(prophylForm.IsFinishedInput);
			}
		}

		internal void ExportProphyl(bool isFinishedInput = false)
		{
			ReadOnlyObservableCollection<InputPlot.PlotView> selectedItems = this.CurrentItems.SelectedItems;

			(bool IsSuccess, string Message) checkResult = CheckProphyl(selectedItems.Count);
			if (!checkResult.IsSuccess)
			{
				ProphylHelper.TraceProphyl(ClientContextHelper.ClientContext.UserId,
				                           selectedItems.Count,
				                           checkResult.Message,
				                           null);
				return;
			}

			string message = string.Empty;
			bool isSuccessOk = false;

			// The wait indicator only ever shows step 1 and then step 4; the steps in between are
			// never set.
			const int NumberOfStep = 4;
			var waitMessage = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.ExportProphylProgressMessage");

			using (var wait = new Core.Map.Spreading.Wait(NumberOfStep, waitMessage, true))
			{
				wait.Position = 1;

				BusinessResult<List<ProphylResult>> br = this.InstanceOf<Prophyl.IProphylManagerService>().SendData(selectedItems.Select(p => p.Id).ToList(),
										isFinishedInput);

				// When the service call fails, the method returns before any result dialog is
				// shown.
				if (!CheckBusinessResult(br))
				{
					return;
				}
				(string MessageToShow, bool IsSuccess) result = BuildProphylResultMessage(selectedItems, br);
				message = result.MessageToShow;
				isSuccessOk = result.IsSuccess;
				wait.Position = NumberOfStep;
			}

			if (isSuccessOk)
			{
				DialogBox.ShowInformation(message, MessageBoxButton.OK);
			}
			else
			{
				DialogBox.Error(message, MessageBoxButton.OK);
			}
		}

		private static (string MessageToShow, bool IsSuccess) BuildProphylResultMessage(ReadOnlyObservableCollection<InputPlot.PlotView> selectedItems, BusinessResult<List<ProphylResult>> br)
		{
			Dictionary<Guid, string> selectedPlotsNames = selectedItems.ToDictionary(item => item.Id, item => item.PlotDescription.Name);
			StringBuilder sb = new StringBuilder();

			// Results with no plot id are general messages and are listed first. A blank line
			// separates them from the per-plot section only when both kinds exist.
			foreach (ProphylResult messageError in br.Value.Where(r => !r.PlotId.HasValue))
			{
				sb.AppendMessage(messageError.Message ?? "");
			}

			if (br.Value.Any(r => r.PlotId.HasValue))
			{
				if (br.Value.Any(r => !r.PlotId.HasValue))
				{
					sb.AppendLine();
				}
			}

			Dictionary<Guid, List<ProphylResult>> errorListByPlotId = new Dictionary<Guid, List<ProphylResult>>();
			foreach (ProphylResult result in br.Value.Where(r => r.PlotId.HasValue))
			{
				if (!errorListByPlotId.ContainsKey(result.PlotId.Value))
				{
					errorListByPlotId.Add(result.PlotId.Value, new List<ProphylResult>());
				}
				errorListByPlotId[result.PlotId.Value].Add(result);
			}

			foreach (KeyValuePair<Guid, List<ProphylResult>> errorList in errorListByPlotId)
			{
				// A result for a plot that is not in the selection gets an empty name, because
				// TryGetValue leaves plotName null.
				selectedPlotsNames.TryGetValue(errorList.Key, out var plotName);
				sb.AppendMessage(plotName + " :");
				foreach (ProphylResult resultError in errorList.Value)
				{
					var codeText = resultError.Code.IsNullOrEmpty() ? string.Empty : " (" + resultError.Code + ")";
					sb.AppendMessage("  - " + resultError.Message + codeText);
				}

				sb.AppendLine();
			}

			return (sb.ToString(),
					selectedItems.Count == br.Value.Count && !br.Value.Any(r => r.Error.HasValue));
		}

		private (bool IsSuccess, string Message) CheckProphyl(int plotCount)
		{
			// Export is allowed only for the default harvest year, exactly one farm in the filter,
			// and one or two selected plots.
			if (this.CurrentHarvestYear != ProphylHelper.DefaultYearId)
			{
				DialogBox.Error("Core.Parcels.Plot.InputPlotForm.ExportProphylHarvestYearError", MessageBoxButton.OK);
				return (false, "ExportProphylHarvestYearError");
			}
			if (this.PlotFilter.DefaultFilterSettings.FarmIds.Count != 1)
			{
				DialogBox.Error("Core.Parcels.Plot.InputPlotForm.ExportProphylFarmCountError", MessageBoxButton.OK);
				return (false, "ExportProphylFarmCountError");
			}
			if (plotCount == 0 || plotCount > 2)
			{
				DialogBox.Error("Core.Parcels.Plot.InputPlotForm.ExportProphylPlotCountError", MessageBoxButton.OK);
				return (false, "ExportProphylPlotCountError");
			}

			return (true, string.Empty);
		}

		#endregion ExportProphylCommand

		#region UpdateRSHCommand

		/// <summary>
		/// Gets UpdateRSHCommand command.
		/// </summary>
		public ViewCommand UpdateRSHCommand
		{
			get
			{
				return GetValue<ViewCommand>(UpdateRSHCommandProperty);
			}
		}

		private static void UpdateRSHCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			InputPlotModule view = e.EntityView;

			if (view == null)
			{
				return;
			}

			// When the save fails the command is marked handled, and the recomputation is skipped.
			e.Handled = !view.Manager.SaveExecutedDefault(sender);

			if (e.Handled)
			{
				return;
			}

			if (view.CurrentItems?.SelectedItems == null)
			{
				return;
			}
			//Si une Colonne RSH est affichée dans la grille diagnostic on supprime le diagnostic car la valeur des rate ne sont plus cohérentes
			view.ClearDiagnosisColumn();

			view.ComputeUpdateRSH();
		}

		#endregion UpdateRSHCommand

		#endregion Events
	}
}
