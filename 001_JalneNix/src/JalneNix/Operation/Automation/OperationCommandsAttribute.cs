/*
 * A property attribute carrying the name of the command array, given as "commands" on
 * OperationAutomator's script.
 */
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    public class OperationCommandsAttribute : PropertyAttribute
    {
        public string ArrayPropertyName { get; }

        public OperationCommandsAttribute(string arrayPropertyName)
        {
            ArrayPropertyName = arrayPropertyName;
        }
    }
}
