/*
 * Wraps an async delegate so it can be run later and compared. Two references are equal when their
 * delegates are equal, meaning the same method on the same target.
 */
using System;
using System.Threading.Tasks;

namespace ZalleDex.Models
{
    public class TaskReference : IEquatable<TaskReference>
    {
        #region Private Variables

        private readonly Func<Task> _func;

        #endregion

        #region Properties

        public Func<Task> Action { get { return _func; } }

        #endregion

        public TaskReference(Func<Task> func)
        {
            _func = func;
        }

        async public Task RunAsync()
        {
            await _func();
        }

        public bool Equals(TaskReference other)
        {
            if (_func != other._func) return false;
            return true;
        }

    }
}
