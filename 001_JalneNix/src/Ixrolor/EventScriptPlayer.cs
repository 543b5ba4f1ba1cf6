using System;
using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// Plays one script at a time. The hooks run on start, on completion and on error; the
    /// player is free again (CurrentContext null) before the completion or error hook runs.
    /// </summary>
    public abstract class EventScriptPlayer<TOption> : EventScriptPlayerBase where TOption : EventPlayingOption
    {
        /// <summary>
        /// A play asked for while another is running is ignored with a warning.
        /// </summary>
        public void Play(TOption option)
        {
            if (option == null) throw new ArgumentNullException(nameof(option));

            var script = option.ScriptAsset ? option.ScriptAsset.Script : option.Script;
            if (script == null) throw new ArgumentException("The option holds no script.", nameof(option));

            if (CurrentContext != null)
            {
                Debug.LogWarning($"[{GetType().Name}] An event is already playing; the new play is ignored.");
                return;
            }

            EventExecutionContext context = null;
            var run = new ScriptRun(this, RuntimeReferenceTable.FindIn(option.SceneForRuntimeReference),
                () =>
                {
                    EndPlay(context);
                    OnCompleteEvent(context, option);
                },
                () =>
                {
                    EndPlay(context);
                    OnErrorEvent(context, option);
                });

            var eventVariables = option.ScriptAsset
                ? GetEventVariables(option.ScriptAsset)
                : new RegularVariableStore();
            context = new EventExecutionContext(run, option.TemporaryVariables ?? new RegularVariableStore(),
                eventVariables);

            CurrentContext = context;
            try
            {
                OnPlayEvent(context, option);
            }
            catch
            {
                CurrentContext = null;
                throw;
            }

            run.Push(script, context, null);
        }

        private void EndPlay(EventExecutionContext context)
        {
            if (CurrentContext == context) CurrentContext = null;
        }

        protected virtual void OnPlayEvent(EventExecutionContext context, TOption option)
        {
        }

        protected virtual void OnCompleteEvent(EventExecutionContext context, TOption option)
        {
        }

        protected virtual void OnErrorEvent(EventExecutionContext context, TOption option)
        {
        }
    }
}
