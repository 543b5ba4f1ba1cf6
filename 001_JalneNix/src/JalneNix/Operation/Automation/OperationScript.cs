/*
 * Ordered command list; SerializeReference lets one array hold different OperationCommand
 * subclasses.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalneNix.Operation.Automation
{
    [Serializable]
    public class OperationScript
    {
        [SerializeReference] private OperationCommand[] commands;
        public IEnumerable<OperationCommand> Commands => commands;
    }
}
