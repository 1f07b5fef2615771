/*
 * Provides the task scheduler with PV's schedulable tasks, creates scheduled-task settings for a
 * request, and reads back treatment-report comments. CreateScheduling looks up the domain's client
 * and user ids in the database. It builds one ScheduledTaskSetting with launch command, language
 * parameter and token, schedules it through TaskManagerHelper, and registers it as a maintenance
 * task when its id is in the maintenance set. Maintenance tasks keep their begin date unconverted,
 * and the upgrade task gets high priority. The upgrade task also launches an executable located
 * from the deployed version rather than from the current directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Task;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.TaskScheduling
{
    public class PVTaskSchedulingApplicationProvider : ITaskSchedulingApplicationProvider
    {
        /// <summary>
        /// Same value as the upgrade task id in PVTaskApplicationProvider. Here it selects
        /// priority, launch path and, through the maintenance set, date handling and maintenance
        /// registration.
        /// </summary>
        static Guid _upgradeDatabaseTaskId = new Guid("88F58932-ED3D-4DA0-A1DE-B06E91362DB5");

        /// <summary>
        /// Holds only the upgrade task id. Membership decides both date conversion and maintenance
        /// registration.
        /// </summary>
        readonly HashSet<Guid> _maintenanceTaskList = new HashSet<Guid> { _upgradeDatabaseTaskId };

        public DateTime GetDateTime(DateTime dateTime, Guid taskId)
        {
            // Maintenance task dates are returned as given. For other tasks, ToLocalTime treats an
            // Unspecified value as UTC and leaves a Local value unchanged.
            if (_maintenanceTaskList.Contains(taskId))
            {
                return dateTime;
            }
            return dateTime.ToLocalTime();
        }


        /// <summary>
        /// Récupère la requête du traitement prévu
        /// </summary>
        /// <param name="planificationRequest">Planification des tâches concernées</param>
        /// <returns>Ensemble des résultats des planifications des tâches</returns>
        public BusinessResult<IEnumerable<ScheduledTask>> CreateScheduling(Scheduling planificationRequest)
        {
            var rslt = new BusinessResult<IEnumerable<ScheduledTask>>();
            rslt.Value = new List<ScheduledTask>();

            // Récupérer les informations de login du compte
            string clientId;
            Guid userId;

            // Renseigner les paramètres de toutes les tâches planifiées
            GetClientIdAndUserId(planificationRequest.DomainId, out clientId, out userId);

            var scheduledTaskSettingList = new List<ScheduledTaskSetting>();

            // Each call creates a new setting id. LaunchingParameters starts with a space and
            // carries the domain language. Token has the form "UserId=<guid>;ClientId=C1" for
            // client C1.
            var schedulingTaskSetting = new ScheduledTaskSetting
            {
                Id = Guid.NewGuid(),
                TaskId = planificationRequest.TaskId,
                EMailTo = planificationRequest.EMailTo,
                EMailToWhenFailed = planificationRequest.EMailToWhenFailed,
                BeginDate = GetDateTime(planificationRequest.BeginDate, planificationRequest.TaskId),
                DomainId = planificationRequest.DomainId,
                LaunchingCommand = GetPVApplicationPath(planificationRequest.TaskId),
                LaunchingParameters = string.Format(
                    CultureInfo.InvariantCulture, " /IP.Localization.Language={0}", PVContextService.GetLanlavikDomainLanguage().Value),
                Token =
                    string.Format(CultureInfo.InvariantCulture, "UserId={0};ClientId={1}", userId.ToString(),
                        clientId)
            };
            // Only the upgrade task is raised to High priority; every other task, including the
            // referential update, is Normal.
            if (schedulingTaskSetting.TaskId == _upgradeDatabaseTaskId)
            {
                schedulingTaskSetting.Priority = TaskPriority.High;
            }
            else
            {
                schedulingTaskSetting.Priority = TaskPriority.Normal;
            }

            scheduledTaskSettingList.Add(schedulingTaskSetting);


            // Planifier
            var scheduleRslt = TaskManagerHelper.ScheduleTasks(scheduledTaskSettingList);
            // The scheduler's outcome is merged into rslt, and its list replaces the empty list
            // set at the start.
            rslt.Merge(scheduleRslt);
            rslt.Value = scheduleRslt.Value;
            // Maintenance registration follows only a successful schedule, so a failed schedule
            // from this call adds no maintenance entry.
            if (rslt.IsSuccess && _maintenanceTaskList.Contains(planificationRequest.TaskId))
            {
                rslt.Merge(TaskManagerHelper.AddMaintenanceTask(schedulingTaskSetting));
            }

            return rslt;
        }

        /// <summary>
        /// Liste les tâches pouvant être planifiées pour les sessions en cours
        /// </summary>
        /// <returns>Liste des tâches planifiables</returns>
        public BusinessResult<IEnumerable<SchedulableTask>> GetSchedulableTasks()
        {
            // Returns exactly two tasks. The upgrade task may be used only on bases of a lower
            // version; the referential update may be used only on bases of the same version.
            var rslt = new BusinessResult<IEnumerable<SchedulableTask>>();
            var schedulableTaskList = new List<SchedulableTask>();
            schedulableTaskList.Add(GetUpgradeDatabaseSchedulingTask());
            schedulableTaskList.Add(GetReferentialUpdateSchedulingTask());
            rslt.Value = schedulableTaskList;
            return rslt;
        }

        public BusinessResult<TaskReport> GetScheduledTaskReport(int domainId, Guid queueTaskIdAssociatedToAScheduledTask)
        {
            // Content is an empty string when no matching report comment is found.
            var report = new TaskReport
            {
                DomainId = domainId,
                Content = GetCommentTreatment(domainId, queueTaskIdAssociatedToAScheduledTask)
            };

            return new BusinessResult<TaskReport>
            {
                Value = report
            };
        }

        private static SchedulableTask GetUpgradeDatabaseSchedulingTask()
        {
            return new SchedulableTask
            {
                ApplicationName = ConfigurationDeployment.ApplicationInformations.ApplicationName,
                Culture = CultureInfo.CurrentCulture.Name,
                TaskId = _upgradeDatabaseTaskId,
                TaskTypeLabel = "Mise à jour de la base de données",
                Version = ConfigurationDeployment.ApplicationInformations.Version,
                CanBeUsedOnBasesOfLowerVersion = true,
                CanBeUsedOnBasesOfSameVersion = false
            };
        }

        /// <summary>
        /// Its task id is a literal not in the maintenance set, so CreateScheduling gives it
        /// local-time dates, Normal priority and the current-directory executable.
        /// </summary>
        private static SchedulableTask GetReferentialUpdateSchedulingTask()
        {
            return new SchedulableTask
            {
                ApplicationName = ConfigurationDeployment.ApplicationInformations.ApplicationName,
                Culture = CultureInfo.CurrentCulture.Name,
                TaskId = new Guid("D28DB1C7-F6C2-4452-8C4F-B30AFF72314A"),
                TaskTypeLabel = "Mise à jour des données référentielles",
                Version = ConfigurationDeployment.ApplicationInformations.Version,
                CanBeUsedOnBasesOfLowerVersion = false,
                CanBeUsedOnBasesOfSameVersion = true
            };
        }

        /// <summary>
        /// Récupérer l'id du compte utilisateur pour ce domaine
        /// </summary>
        /// <param name="domainId">Domaine</param>
        /// <param name="clientId">Id du client (nop)</param>
        /// <param name="userId">Id du compte utilisateur</param>
        private static void GetClientIdAndUserId(int domainId, out string clientId, out Guid userId)
        {
            // This BusinessResult is local and not returned; the session is completed
            // unconditionally.
            var br = new BusinessResult();
            string query = @"SELECT L.ClientId, U.Id as UserId, L.DomainId FROM IP.Licence L
                            INNER JOIN PV.Users U ON U.DomainId = L.DomainId
                            WHERE L.DomainId = @DomainId";

            clientId = string.Empty;
            userId = Guid.Empty;
            using (var s = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = s.CreateSqlCommand(query))
                {
                    cmd.SetParam(@"@DomainId", domainId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first row read is used. The query has no ORDER BY, so when a
                        // domain has several users, which user comes first is up to SQL Server.
                        if (reader.Read())
                        {
                            clientId = reader.GetStringValue("ClientId");
                            userId = reader.GetGuidValue("UserId");
                        }
                    }
                }
                s.Complete();
            }
        }

        private static string GetCommentTreatment(int domainId, Guid taskQueueId)
        {
            BusinessResult br = new BusinessResult();
            // Finds the scheduled-task setting linked to the given queue entry. Among all owned
            // queue entries of that setting in the domain, it takes the comment of the one with
            // the highest StatusId. The subquery must return at most one setting id, or SQL Server
            // raises an error.
            var query = @" SELECT TOP 1 TR.Comment
                              FROM IP.TreatmentReport TR
                              INNER JOIN IP.TaskQueue TQ ON TQ.TreatmentReportId = TR.Id AND TQ.DomainId = TR.DomainId
                              INNER JOIN IP.TaskQueueScheduledTaskSetting TQSTS ON TQSTS.TaskQueueId = TQ.Id AND TQSTS.DomainId = TQ.DomainId
                              WHERE TQSTS.DomainId = @DomainId
                              AND TQSTS.ScheduledTaskSettingId = (SELECT ScheduledTaskSettingId FROM IP.TaskQueueScheduledTaskSetting WHERE TaskQueueId = @TaskQueueId) 
                              AND TQ.OwnerId IS NOT NULL
                              ORDER BY StatusId DESC";

            // Stays empty when no row matches.
            string comment = string.Empty;


            using (var s = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                using (var cmd = s.CreateSqlCommand(query))
                {
                    cmd.SetParam(@"@DomainId", domainId);
                    cmd.SetParam(@"@TaskQueueId", taskQueueId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            comment = reader.GetStringValue("Comment");
                        }
                    }
                }
                s.Complete();
            }

            return comment;
        }

        /// <summary>
        /// Récupérer le répertoire de l'application en fonction de la tâche planifiée
        /// </summary>
        /// <param name="taskId">Id de la tâche</param>
        /// <returns>Réprertoire de l'application</returns>
        public static string GetPVApplicationPath(Guid taskId)
        {
            var version = new Version(ConfigurationDeployment.ApplicationInformations.Version).ToString();
            if (GuidHelper.IsEqual(taskId, _upgradeDatabaseTaskId))
            {
                return string.Format(CultureInfo.InvariantCulture, @"..\..\..\{0}\Program\Client\PV.Application.exe", version);
            }
            else
            {
                return @".\PV.Application.exe";
            }
        }
    }
}
