/*
 * Exception type that carries only a message and adds no state of its own.
 */
using System;

namespace Ixrolor
{
    public class ScriptExecutionException : Exception
    {
        public ScriptExecutionException(string message) : base(message)
        {
        }
    }
}
