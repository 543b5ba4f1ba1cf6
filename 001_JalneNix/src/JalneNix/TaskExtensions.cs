using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace JalneNix
{
    /// <summary>
    /// The bodies are empty: the task keeps running, and its result and exceptions are not observed
    /// here.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Explicitly ignore a task. Useful to silence 'fire and forget' warnings.
        /// </summary>
        public static void Forget(this Task task) { }

        /// <summary>
        /// Explicitly ignore a task. Useful to silence 'fire and forget' warnings.
        /// </summary>
        public static void Forget<T>(this Task<T> task) { }
    }
}
