// Stand-in for the maker's framework interface Lanlavik.Progiciel.Task.ITaskApplicationProvider: the task rules of an application.
using System;

namespace Lanlavik.Progiciel.Task
{
    public interface ITaskApplicationProvider
    {
        /// <summary>Whether the task may run on a database of the given version.</summary>
        bool IsTaskCompatibleWithBase(int domainId, Guid taskId, string databaseVersionstring);
    }
}
