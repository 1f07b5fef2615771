/*
 * A List of TaskPVTechnicalLogging that starts empty, presized to a capacity, or as a copy of a
 * given sequence; the capacity only reserves storage and adds no items.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>Technical logs of task runs.</summary>
    public class TaskPVTechnicalLoggingCollection : List<TaskPVTechnicalLogging>
    {
        public TaskPVTechnicalLoggingCollection() { }

        public TaskPVTechnicalLoggingCollection(int capacity) : base(capacity) { }

        public TaskPVTechnicalLoggingCollection(IEnumerable<TaskPVTechnicalLogging> technicalLoggings) : base(technicalLoggings) { }
    }
}
