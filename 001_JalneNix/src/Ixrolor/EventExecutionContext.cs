using System;
using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// What a command sees of its play. The object stays usable after the play, so its
    /// variables can still be read.
    /// </summary>
    public class EventExecutionContext : IVariableStoreContainer
    {
        private readonly ScriptRun run;

        internal EventExecutionContext(ScriptRun run, IVariableStore temporaryVariables, IVariableStore eventVariables)
        {
            this.run = run;
            TemporaryVariables = temporaryVariables;
            EventVariables = eventVariables;
        }

        /// <summary>
        /// Shared by every script of the play, inserted ones included.
        /// </summary>
        public IVariableStore TemporaryVariables { get; }

        /// <summary>
        /// The playing asset's store; a script run by Insert gets its own.
        /// </summary>
        public IVariableStore EventVariables { get; }

        /// <summary>
        /// The RuntimeReferenceTable of the option's scene, or null (ExposedReferences then give
        /// their default value).
        /// </summary>
        public IExposedPropertyTable ReferenceResolver => run.ReferenceResolver;

        public EventScriptPlayerBase Player => run.Player;

        public T GetModule<T>() where T : EventScriptPlayerModule => Player.GetModule<T>();

        /// <summary>
        /// Plays script with this context's variables before the current script goes on, then
        /// calls onDone.
        /// </summary>
        public void InsertInherit(EventScript script, Action onDone)
        {
            run.Push(script, this, onDone);
        }

        /// <summary>
        /// Plays the asset's script before the current script goes on, then calls onDone. It
        /// shares the temporary variables; its event variables are eventVariables, or the
        /// asset's own saved store when null.
        /// </summary>
        public void Insert(EventScriptAsset scriptAsset, Action onDone, IVariableStore eventVariables = null)
        {
            var context = new EventExecutionContext(run, TemporaryVariables,
                eventVariables ?? Player.GetEventVariables(scriptAsset));
            run.Push(scriptAsset.Script, context, onDone);
        }

        /// <summary>
        /// Logs the exception and ends the play through the player's error hook.
        /// </summary>
        public void RaiseError(Exception exception)
        {
            run.Fail(exception);
        }
    }
}
