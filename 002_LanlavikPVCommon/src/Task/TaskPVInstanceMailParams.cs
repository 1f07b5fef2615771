/*
 * Holds the recipients of a task instance's error and success logs, and the text added to the body
 * of its mail.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>The mail a task instance sends.</summary>
    public class TaskPVInstanceMailParams
    {
        public string RecepientLogError { get; set; }

        public string RecepientLogSuccess { get; set; }

        public string TextComplementBody { get; set; }
    }
}
