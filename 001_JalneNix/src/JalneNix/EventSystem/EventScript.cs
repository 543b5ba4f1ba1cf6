/*
 * Runs an event's commands in order. EventScript only holds the serialized EventCommandList. Play
 * starts a run at the end of the next frame, and NextLine then walks the lines. A Sync line waits
 * for its stream to complete before the next line starts, while an Async line starts and the walk
 * moves on at once. Every started stream is merged into AllCommandStreams. The Subject returned by
 * Play completes when the index passes the last line, which does not wait for trailing Async
 * commands.
 */
using System;
using System.Collections.Generic;
using Malee.List;
using Skeu;
using UniRx;
using UnityEngine;
using Malee;

namespace JalneNix.EventSystem
{
    [Serializable]
    public class EventScript
    {
        [SerializeField, EventCommandListReorderableAttribute(paginate = true)]
        EventCommandList _Commands;

        Dictionary<string, Type> RequestedReferences;

        public EventCommandList Commands => _Commands;
    }

    [Serializable]
    public class EventCommandList : ReorderableArray<EventCommand>
    {
        [NonSerialized]
        bool _IsRunning;
        bool IsRunning { get { return _IsRunning; } set { _IsRunning = value; } }
        Subject<Unit> CurrentExecution;
        private EventExecutionContext Context { get; set; }

        int Line;

        private IObservable<Unit> _AllCommandStreams;
        public IObservable<Unit> AllCommandStreams => _AllCommandStreams;

        float tempAdvancedTime = 0;

        public IObservable<Unit> Play(EventExecutionContext context)
        {
            // A second Play while a run is active returns null instead of a stream.
            if (IsRunning) return null;

            CurrentExecution?.Dispose();
            CurrentExecution = new Subject<Unit>();

            IsRunning = true;
            // Gives commands a way back to this list through the context.
            context.EventCommandList = this;

            Context = context;
            Line = 0;
            ClearCommandStreams();

            // Starting on a later frame lets the caller subscribe to the returned Subject first.
            // Otherwise an empty list would complete before anyone could observe it.
            Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(_ =>
            {
                NextLine();
            });
            return CurrentExecution;
        }

        void NextLine()
        {
            if (!IsRunning) return;
            Debug.Log("EventCommandList: Advance line " + (Time.unscaledTime - tempAdvancedTime).ToString());
            tempAdvancedTime = Time.unscaledTime;
            if (Count <= Line) //All commands are completed
            {
                Complete();
                return;
            }
            switch (this[Line].ExecutionMode)
            {
                case ExecutionModeType.Sync: //Sync commands are necessarily completed before proceeding to the next line.
                    var stream = this[Line].Execute(Context);
                    // Line is advanced before subscribing, because a stream that completes during
                    // Subscribe calls NextLine re-entrantly, and that call must already read the
                    // following index.
                    Line++;
                    stream.Subscribe(_ => { }, () => { NextLine(); });
                    AddToCommandStreams(stream);
                    break;

                // Example: with lines [Async A, Sync B, Async C], A and B start in the same call.
                // C starts when B completes, and Complete then runs at once without waiting for A
                // or C.
                case ExecutionModeType.Async: //Async commands are not necesaarily completed before proceeding to the next line.
                    AddToCommandStreams(this[Line].Execute(Context));
                    Line++;
                    NextLine();
                    break;
            }
        }

        void ClearCommandStreams()
        {
            _AllCommandStreams = null;
        }
        void AddToCommandStreams(IObservable<Unit> stream)
        {
            if (_AllCommandStreams == null) _AllCommandStreams = stream;
            else _AllCommandStreams = Observable.Merge(_AllCommandStreams, stream);
        }

        void Complete()
        {
            IsRunning = false;
            CurrentExecution.OnCompleted();
        }
    }

    public class EventCommandListReorderableAttribute : ReorderableCallbackableAttribute
    {

    }
}
