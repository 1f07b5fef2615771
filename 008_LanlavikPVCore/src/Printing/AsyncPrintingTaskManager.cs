using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Printing.Group;
using Lanlavik.PV.Engine.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Printing
{
	/// <summary>
	/// Prints farm documents in the background for farms changed since the last successful run and
	/// records status on the task queue.
	/// </summary>
	public class AsyncPrintingTaskManager : ITaskPVManager
	{
		public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
		{
			// A null result is replaced so merges below never fail; the caller then does not see
			// those violations.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			try
			{
				businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTaskStatus(taskPVInstance.TaskQueueId, QueueTaskStatus.Running));

				AsyncPrintingSettings asyncPrintingSetting;
				// Parameters passed directly take priority; otherwise settings are loaded by queue
				// id.
				if (parameters != null && parameters is AsyncPrintingSettings)
					asyncPrintingSetting = parameters as AsyncPrintingSettings;
				else
					asyncPrintingSetting = ServiceInstanceHelper.AsyncPrintingSettingsService.LoadParameters(taskPVInstance.TaskQueueId).Value;

				if (asyncPrintingSetting == null)
				{
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateTasksTreatmentReport(new HashSet<Guid> { taskPVInstance.TaskQueueId }, "Aucun paramétrage récupéré, la tâche est mal paramétrée.", Lanlavik.Progiciel.Data.Treatment.TreatmentState.Error));
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTaskStatus(taskPVInstance.TaskQueueId, QueueTaskStatus.Error));
					return;
				}

				// Find returns null when no campaign concept exists, which throws here and ends in
				// the catch block as Error.
				Guid campaignId = asyncPrintingSetting.Concepts.Find(x => x.Concept == Concept.Campaign).ValueId;
				Guid documentCategoryId = asyncPrintingSetting.DocumentCategoryId;
				GroupPrintingSettings grpPrintingSettings = ServiceInstanceHelper.SettingsService.LoadGroupPrinting(PVContextLevel.AgroAssociation, out BusinessResult businessResultSettings);
				businessResult.Merge(businessResultSettings);

				if (!CommonRule.IsSFTPSettingsComplete(grpPrintingSettings.SFTPSettings))
				{
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTasksStatus(new HashSet<Guid> { taskPVInstance.TaskQueueId }, QueueTaskStatus.Error, "Le paramétrage SFTP est incomplet."));
					return;
				}

				BusinessResult<DocumentCategoryCollection> documentCategoryCollectionBR = ServiceInstanceHelper.InputDocumentCategoryService.LoadDocumentCategories();

				BusinessResult<List<Guid>> farmIdsBR = ServiceInstanceHelper.AsyncPrintingSettingsService.GetFarmIdsToReport(asyncPrintingSetting.LastSucceededExecution);

				// A null farm list ends the task as Finished with an error treatment report, not
				// as a failed task.
				if (farmIdsBR.Value == null)
				{
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateTasksTreatmentReport(new HashSet<Guid> { taskPVInstance.TaskQueueId }, "Aucune exploitation à éditer.", Lanlavik.Progiciel.Data.Treatment.TreatmentState.Error));
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTaskStatus(taskPVInstance.TaskQueueId, QueueTaskStatus.Finished));
					return;
				}

				BusinessResult<Dictionary<Guid, Guid>> farmIdFarmGroupIds = ServiceInstanceHelper.InputFarmService.LoadFarmGroupIdsFromFarmIds(farmIdsBR.Value);
				businessResult.Merge(farmIdFarmGroupIds);

				// dans l'onglet planification, pour les "Tâches en arrière plan", une mise à jour automatique des données de la fonction "Editer (sélection de travaux pour les parcelles sélectionnées)" est automatiquement effectuée,
				// pour les documents en format PDF, qui sont mis à disposition ensuite dans un répertoire SFTP.
				// Ces documents sont ventilés dans des Sous Répertoires par coopérative,
				// puis à l'intérieur de ces répertoires, ils sont ventilés par agriculteur.
				// La tâche est cumulative, si elle a déjà été exécutée au moins une fois.
				// Elle recherche les exploitations correspondant aux parcelles qui sont soit nouvellement à éditer depuis la dernière exécution de la tâche,
				// soit dont un changement a été effectué depuis la dernière exécution de la tâche, 
				// par exemple, un changement de culture, itinéraire technique, semis, entrée ou sortie de surface, etc. 
				// Pour cela, elles recherchent l'exploitation jusqu'à l'entité parcelle cultivée,
				// où le champ interne Changed a été mis à "1" depuis la dernière exécution de la tâche.

				var docCategories = documentCategoryCollectionBR.Value.Where(x => x.Id == documentCategoryId).ToList();
				IObjectProviderOwner grpPrintingModule = new GrpPrintingModule();
				GrpPrintingManager grpPrinting = new GrpPrintingManager(grpPrintingModule.Context,
																		grpPrintingSettings,
																		new DocumentCategoryCollection(docCategories),
																		new DefaultFilterSettings() { FarmIds = farmIdsBR.Value, HarvestYearId = campaignId, FarmGroupIds = farmIdFarmGroupIds.Value?.Values.ToList() },
																		PrintingKinds.GroupDocumentPrinting, PrintingAssembly.AssemblyUsingDocumentCategory, PrintingDestination.ModalPreview, "", new Dictionary<ReportConceptKinds, List<Guid>>(), true);

				grpPrinting.Printing(out _);
				// Finished is set before the last-run date is saved; if saving fails the status is
				// overwritten with Error, so the next run repeats the same farms.
				businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTaskStatus(taskPVInstance.TaskQueueId, QueueTaskStatus.Finished));

				// mise à jour le "Dernier lancement réussi le" avec la date courante.
				BusinessResult brSetLastLaunch = ServiceInstanceHelper.AsyncPrintingSettingsService.UpdateLastSucceededExecution(asyncPrintingSetting.Id);
				if (brSetLastLaunch.HasViolations())
				{
					// si la MAJ s'est mal passée, on met la tâche en erreur.
					businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTasksStatus(new HashSet<Guid> { taskPVInstance.TaskQueueId }, QueueTaskStatus.Error, brSetLastLaunch.GetAllViolationMessages()));
				}
			}
			catch (Exception ex)
			{
				// Any exception marks the task as Error with the message and stack trace as
				// report; it is not rethrown.
				businessResult.Merge(ServiceInstanceHelper.TaskManagerService.UpdateQueueTasksStatus(new HashSet<Guid> { taskPVInstance.TaskQueueId }, QueueTaskStatus.Error, ex.Message + " " + ex.StackTrace));
			}
		}
	}
}
