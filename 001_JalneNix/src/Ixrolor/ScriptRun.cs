using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Ixrolor
{
    /// <summary>
    /// One play: a stack of scripts, each played command by command. A nested script pushed by
    /// InsertInherit or Insert runs to its end before the script below it goes on; its onDone is
    /// called when it is popped. The first error ends the whole play.
    /// </summary>
    internal class ScriptRun
    {
        private class Frame
        {
            public EventCommand[] Commands;
            public int Next;
            public EventExecutionContext Context;
            public Action OnDone;
            public CommandExecutionHandle Pending;
        }

        private readonly Stack<Frame> frames = new Stack<Frame>();
        private readonly Action onCompleted;
        private readonly Action onFailed;
        private bool advancing;

        public ScriptRun(EventScriptPlayerBase player, IExposedPropertyTable referenceResolver,
            Action onCompleted, Action onFailed)
        {
            Player = player;
            ReferenceResolver = referenceResolver;
            this.onCompleted = onCompleted;
            this.onFailed = onFailed;
        }

        public EventScriptPlayerBase Player { get; }
        public IExposedPropertyTable ReferenceResolver { get; }
        public bool IsEnded { get; private set; }

        public void Push(EventScript script, EventExecutionContext context, Action onDone)
        {
            if (IsEnded)
            {
                Debug.LogWarning("[Ixrolor] A script was inserted after its play had ended; it is not played.");
                return;
            }

            var commands = script?.CommandList?.Where(c => c != null).ToArray() ?? new EventCommand[0];
            frames.Push(new Frame { Commands = commands, Context = context, OnDone = onDone });
            Advance();
        }

        public void Fail(Exception exception)
        {
            Debug.LogException(exception);
            if (IsEnded) return;

            IsEnded = true;
            frames.Clear();
            onFailed();
        }

        /// <summary>
        /// Runs commands until the top script waits on a handle or the play ends. Calls made
        /// while it runs (a handle completed inside Execute, a pushed script) are picked up by
        /// the running loop instead of nesting.
        /// </summary>
        private void Advance()
        {
            if (advancing) return;
            advancing = true;
            var completed = false;

            try
            {
                while (!IsEnded)
                {
                    if (frames.Count == 0)
                    {
                        IsEnded = true;
                        completed = true;
                        break;
                    }

                    var frame = frames.Peek();
                    if (frame.Pending != null && !frame.Pending.IsCompleted) break;

                    if (frame.Next >= frame.Commands.Length)
                    {
                        frames.Pop();
                        try
                        {
                            frame.OnDone?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Fail(e);
                        }

                        continue;
                    }

                    var command = frame.Commands[frame.Next++];
                    frame.Pending = new CommandExecutionHandle(OnCommandCompleted);
                    try
                    {
                        command.Execute(frame.Context, frame.Pending);
                    }
                    catch (Exception e)
                    {
                        Fail(e);
                    }
                }
            }
            finally
            {
                advancing = false;
            }

            if (completed) onCompleted();
        }

        private void OnCommandCompleted()
        {
            if (!IsEnded) Advance();
        }
    }
}
