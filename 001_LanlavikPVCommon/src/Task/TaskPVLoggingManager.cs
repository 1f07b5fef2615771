/*
 * Collects the log entries of one task instance run and sends them to the task manager service.
 * AddTaskPVLog creates the log and its id, which technical, business and synthetic entries then
 * carry as TaskLogId. Technical entries are sent at once, while business and synthetic entries are
 * kept in memory and only sent by the Save methods, so they must be called before the manager is
 * dropped. AddBusinessInfo builds a tree of title entries on top of AddTaskPVBusinessLogging, and
 * the service is resolved lazily unless one is passed to a constructor.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;


namespace Lanlavik.PV.Common.Task
{
    public class TaskPVLoggingManager
    {
        #region Accessors

        /// <summary>
        /// Set by the save methods once a buffered entry with info level 1 has been sent.
        /// </summary>
        public bool HasSaveLogTitleLevelOne { get; set; } = false;

        /// <summary>
        /// Set to true by every call to AddTaskPVBusinessLogging, whatever the level of the entry.
        /// </summary>
        public bool HasError { get; set; } = false;
        public bool HasErrorLevelOne { get; set; } = false;

        /// <summary>
        /// Id du Titre du Niveau 1 pour les fichiers non importes
        /// </summary>
        public Guid LogTitleNoImported { get; set; } = Guid.Empty;

        /// <summary>
        /// Id du Titre du Niveau 1 pour les fichiers partiellement importes
        /// </summary>
        public Guid LogTitlePartiallyImported { get; set; } = Guid.Empty;

        /// <summary>
        /// Id du Titre du Niveau 1 pour le concept
        /// </summary>
        public Guid LogTitleConcept { get; set; } = Guid.Empty;

        /// <summary>
        /// Ordre du Titre du Niveau 1 pour le concept
        /// </summary>
        public int LogOrderConcept { get; set; }

         /// <summary>
        /// Id de la trace dans le log (TaskPVLoggings)
        /// </summary>
        public Guid TaskPVLogId { get { return this._taskPVLogId; } }

        /// <summary>
        /// Id de l'instance de la template (TaskPVInstances)
        /// </summary>
        public Guid TaskPVInstanceId { get { return this._taskPVInstanceId; } }

        /// <summary>
        /// Exposes the buffer itself: null until the first business entry is added, and emptied by
        /// SaveTaskPVBusinessLoggings.
        /// </summary>
        public List<TaskPVBusinessLogging> TaskPVBusinessLogs { get { return this._taskPVBusinessLogs; } }
        #endregion

        #region Membres

        private Guid _taskPVLogId;
        private Guid _taskPVInstanceId;
        private List<TaskPVBusinessLogging> _taskPVBusinessLogs;
        private TaskPVBusinessSyntheticLoggingCollection _taskPVBusinessSyntheticLogs;
        private bool _hasBusinessTitleLevelOne = false;
        private bool _hasSyntheticTitleLevelOne = false;
        /// <summary>
        /// Maps (parent id, name) to the id of an entry added with order 1 or LogOrderConcept, so
        /// such title entries are created once per parent and name.
        /// </summary>
        private readonly Dictionary<Tuple<Guid, string>, Guid> _businessLogNameIds = new Dictionary<Tuple<Guid, string>, Guid>();
        private ITaskPVManagerService _taskPVManagerService = null;

        #endregion

        #region Constructeur
        public TaskPVLoggingManager(ITaskPVManagerService taskPVManagerService = null)
        {
            this._taskPVManagerService = taskPVManagerService;
        }

        /// <summary>
        /// Use this to append to an existing log: AddTaskPVLog then returns this id without
        /// creating another log.
        /// </summary>
        public TaskPVLoggingManager(Guid taskPVLogId, ITaskPVManagerService taskPVManagerService = null)
        {
            this._taskPVManagerService = taskPVManagerService;
            this._taskPVLogId = taskPVLogId;
        }
        #endregion


        /// <summary>
        /// Returns the current log id when one is already set, so repeated calls create a single
        /// log; otherwise records the instance id, generates a new log id and asks the service to
        /// create the log stamped with the current time.
        /// </summary>
        public Guid AddTaskPVLog(Guid idTaskPVInstance)
        {
            if (!_taskPVLogId.IsNullOrEmpty())
                return _taskPVLogId;

            _taskPVInstanceId = idTaskPVInstance;
            _taskPVLogId = Guid.NewGuid();
            BusinessResult br;
            TaskPVManagerService.AddTaskPVLog(idTaskPVInstance,_taskPVLogId, DateTime.Now, out br);

            return _taskPVLogId;
        }

        #region .: Task PV manager service :.

        /// <summary>
        /// Uses the service given to the constructor, or resolves it once from
        /// ServiceProviderHelper and keeps it for later calls.
        /// </summary>
        private ITaskPVManagerService TaskPVManagerService =>
            _taskPVManagerService ?? (_taskPVManagerService = ServiceProviderHelper<ITaskPVManagerService>.Instance);

        #endregion .: Task PV manager service :.

        #region Logging Techniques

        /// <summary>
        /// Builds one technical entry timestamped now and sends it at once; does nothing while the
        /// log id is Guid.Empty, that is before AddTaskPVLog or the id constructor has set one.
        /// </summary>
        public void AddTaskPVTechnicalLogging(int volume, string technicalError,TaskPVTechnicalLogKind taskPVTechnicalLog)
        {
            BusinessResult br = new BusinessResult();
            if (_taskPVLogId == Guid.Empty)
                return;

            TaskPVTechnicalLogging taskPVLogTechnic = new TaskPVTechnicalLogging();
            taskPVLogTechnic.Id = Guid.NewGuid();
            taskPVLogTechnic.TaskLogId = _taskPVLogId;
            taskPVLogTechnic.TechnicalError = technicalError;
            taskPVLogTechnic.TechnicalLogKind = taskPVTechnicalLog;
            taskPVLogTechnic.Volume = volume;
            taskPVLogTechnic.DateEnd = DateTime.Now;
            AddTaskPVTechnicalLogging(taskPVLogTechnic, br);
        }

        public void AddTaskPVTechnicalLogging(TaskPVTechnicalLogging log, BusinessResult br)
        {
            var logs = new List<TaskPVTechnicalLogging>();
            logs.Add(log);
            AddTaskPVTechnicalLogging(logs, br);
        }

        /// <summary>
        /// A null list sends nothing; otherwise the whole list goes in a single service call.
        /// </summary>
        public void AddTaskPVTechnicalLogging(List<TaskPVTechnicalLogging> logs, BusinessResult br)
        {
            if (logs != null)
                TaskPVManagerService.AddTaskPVTechnicalLogging(logs, out br);
        }

        #endregion

        #region Logging Business

        /// <summary>
        /// Buffers a business entry and returns its id, which callers pass as parent of later
        /// entries.
        /// </summary>
        public Guid AddTaskPVBusinessLogging(string name, int order, InfoLevelLog level, Guid parent)
        {
            if (_taskPVBusinessLogs == null)
                _taskPVBusinessLogs = new List<TaskPVBusinessLogging>();

            var keyTuple = Tuple.Create(parent, name);

            // Only title-like entries (order 1 or the concept order) are deduplicated: adding
            // "Title" twice under the same parent with order 1 returns the first id both times,
            // while order 5 would create two entries.
            if (order == 1 || order == LogOrderConcept)
            {
                if (_businessLogNameIds.ContainsKey(keyTuple))
                    return _businessLogNameIds[keyTuple];
            }

            var log = new TaskPVBusinessLogging();
            log.Id = Guid.NewGuid();
            log.ParentId = parent;
            log.TaskLogId = _taskPVLogId;
            log.InfoLevel = (int)level;

            // Names longer than 2000 characters are cut to their first 2000; synthetic entries
            // below use a limit of 200.
            if (name != null && name.Length > 2000)
            {
                log.Name = name.Substring(0, 2000);
            }
            else
            {
                log.Name = name;
            }

            log.Order = order;

            if (log.InfoLevel == 1)
                _hasBusinessTitleLevelOne = true;

            _taskPVBusinessLogs.Add(log);
            // The key is registered only after the lookup above returned nothing, so Add never
            // meets an existing key.
            if (order == 1 || order == this.LogOrderConcept)
                _businessLogNameIds.Add(keyTuple, log.Id);

            HasError = true;

            return log.Id;
        }

        /// <summary>
        /// Buffers a synthetic entry under the caller's id; unlike business entries there is no
        /// deduplication by name.
        /// </summary>
        public Guid AddTaskPVBusinessSyntheticLogging(Guid id, string name, int order, InfoLevelLog level, Guid parent, TaskPVTechnicalLogState state)
        {
            var log = new TaskPVBusinessSyntheticLogging();
            if (_taskPVBusinessSyntheticLogs == null)
                _taskPVBusinessSyntheticLogs = new TaskPVBusinessSyntheticLoggingCollection();

            log.Id = id;
            log.ParentId = parent;
            log.TaskLogId = _taskPVLogId;
            log.InfoLevel = (int)level;
            log.State = state;

            if (name != null && name.Length > 200)
            {
                log.Name = name.Substring(0, 200);
            }
            else
            {
                log.Name = name;
            }

            log.Order = order;

            if (log.InfoLevel == 1)
                _hasSyntheticTitleLevelOne = true;

            _taskPVBusinessSyntheticLogs.Add(log);
            return log.Id;
        }

        /// <summary>
        /// Adds an import message under a generated title tree and returns the new entry id. With
        /// an empty parent, the first call creates a concept title with order LogOrderConcept and,
        /// for Warning or higher, a "not imported" title with order 1 under it; Info messages then
        /// go under the concept title and Warning-or-higher ones under the "not imported" title. A
        /// non-empty parent bypasses the tree. Other levels with an empty parent add nothing and
        /// return Guid.Empty.
        /// </summary>
        public Guid AddBusinessInfo(string mess, int order, InfoLevelLog level, Guid parent, Concept importConcept)
        {
            // Every occurrence of "Shape" in the message is replaced by a localized resource text.
            if (!String.IsNullOrEmpty(mess) && mess.Contains("Shape"))
                mess = mess.Replace("Shape", ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogShapeRename"));

            var ret = Guid.Empty;

            if (this.LogTitleConcept == Guid.Empty && parent == Guid.Empty)
            {
                // The resource key ends with the concept name, so each Concept value has its own
                // title text.
                var titleConcept = ResourcesString.GetString("Core.Import.%Activity%.WizardImportForm.LogConcept" + importConcept.ToString());
                this.LogTitleConcept = this.AddTaskPVBusinessLogging(titleConcept, this.LogOrderConcept, InfoLevelLog.Title, Guid.Empty);
            }

            if (this.LogTitleNoImported == Guid.Empty && parent == Guid.Empty && (int)level >= (int)InfoLevelLog.Warning)
            {
                this.LogTitleNoImported = this.AddTaskPVBusinessLogging(ResourcesString.GetString("Core.Import.%Activity%.WizardImportForm.LogNo" + importConcept.ToString() + "TitleImported"), 1, InfoLevelLog.Info, this.LogTitleConcept);
            }

            if (parent == Guid.Empty)
            {
                if (level == InfoLevelLog.Info)
                    ret = this.AddTaskPVBusinessLogging(mess, order, level, this.LogTitleConcept);

                if ((int)level >= (int)InfoLevelLog.Warning)
                {
                    ret = this.AddTaskPVBusinessLogging(mess, order, level, this.LogTitleNoImported);
                }
            }
            else
            {
                ret = this.AddTaskPVBusinessLogging(mess, order, level, parent);
            }

            return ret;
        }

        public Guid AddTaskPVBusinessSyntheticLogging(string name, int order, InfoLevelLog level, Guid parent, TaskPVTechnicalLogState state)
        {
            return AddTaskPVBusinessSyntheticLogging(Guid.NewGuid(), name, order, level, parent, state);
        }

        /// <summary>
        /// Sends the buffered business entries in batches of at most 1000 per service call, then
        /// empties the buffer. For 2500 entries the loop sends 1000, 1000 and 500, with index
        /// reaching 1000, 2000 and 2500.
        /// </summary>
        public void SaveTaskPVBusinessLoggings()
        {
            BusinessResult br = default;
            int cpt = 1000;
            int cptCurrent = 0;
            int index = 0;
            if (_taskPVBusinessLogs != null && _taskPVBusinessLogs.Count > 0)
            {
                var logs = new List<TaskPVBusinessLogging>();
                while (index < _taskPVBusinessLogs.Count)
                {
                    for (int i = index; i < _taskPVBusinessLogs.Count && cptCurrent < cpt; i++, cptCurrent++)
                    {
                        logs.Add(_taskPVBusinessLogs[i]);
                        index++;
                    }
                    TaskPVManagerService.SaveTaskPVBusinessLoggings(logs, out br);
                    // The same list object is reused for each batch, so it is cleared after every
                    // call and cptCurrent restarts the count for the next batch.
                    logs.Clear();
                    cptCurrent = 0;
                }
                _taskPVBusinessLogs.Clear();

                if (_hasBusinessTitleLevelOne)
                    HasSaveLogTitleLevelOne = true;
            }
        }

        /// <summary>
        /// Sends all synthetic entries in one call; on failure the buffer is kept, so a later call
        /// sends them again.
        /// </summary>
        public void SaveTaskPVBusinessSyntheticLoggings()
        {
            if (_taskPVBusinessSyntheticLogs != null && _taskPVBusinessSyntheticLogs.Any())
            {
                var ret = TaskPVManagerService.SaveTaskPVBusinessSyntheticLoggings(_taskPVBusinessSyntheticLogs);
                if (ret.IsSuccess == false)
                    return;

                _taskPVBusinessSyntheticLogs.Clear();

                if (_hasSyntheticTitleLevelOne)
                    HasSaveLogTitleLevelOne = true;
            }
        }

        /// <summary>
        /// LogKinds is tested as flags, so a value combining Business and SynthBusiness saves both,
        /// business entries first.
        /// </summary>
        public void SaveTaskPVLoggings(LogKinds logKind)
        {
            if ((logKind & LogKinds.Business) == LogKinds.Business)
                SaveTaskPVBusinessLoggings();

            if ((logKind & LogKinds.SynthBusiness) == LogKinds.SynthBusiness)
                SaveTaskPVBusinessSyntheticLoggings();
        }

        /// <summary>
        /// Loads what the service has stored for the current log id, not the unsaved buffers.
        /// </summary>
        public BusinessResult<TaskPVTechnicalLoggingCollection> LoadTaskPVTechnicalLogs()
        {
            return TaskPVManagerService.LoadTaskPVTechnicalLogs(_taskPVLogId);
        }

        public BusinessResult<List<TaskPVBusinessLogging>> LoadTaskPVBusinessLogs()
        {
            return TaskPVManagerService.LoadTaskPVBusinessLogs(_taskPVLogId);
        }

        #endregion
    }
}
