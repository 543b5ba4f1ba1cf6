using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Seldemex.Utilities
{
    /// <summary>
    /// Runs queued task factories one at a time in FIFO order. Each DoAsync completes when its own
    /// factory's task finishes.
    /// </summary>
    public class SequentialUniTaskQueue
    {
        public delegate UniTask CreateTask();

        private readonly Queue<CreateTask> taskCreatorQueue = new Queue<CreateTask>();
        private CreateTask currentTask;
        private readonly Subject<CreateTask> onTaskCompleted = new Subject<CreateTask>();

        public async UniTask DoAsync(CreateTask createUniTask)
        {
            taskCreatorQueue.Enqueue(createUniTask);
            // Subscribed before the consumer starts, so a task that finishes synchronously still
            // reaches this waiter. Matching is by delegate reference: the same instance queued
            // twice resumes both callers after its first run.
            var completion = onTaskCompleted.Where(t => t == createUniTask).ToUniTask(true);
            // A null currentTask means no consumer loop is running. The new loop runs
            // synchronously up to its first await.
            if (currentTask == null) ConsumeQueuedTasks();
            await completion;
        }

        private async UniTaskVoid ConsumeQueuedTasks()
        {
            if (currentTask != null) throw new System.InvalidOperationException();

            while (taskCreatorQueue.Any())
            {
                currentTask = taskCreatorQueue.Dequeue();
                await currentTask();
                onTaskCompleted.OnNext(currentTask);
            }

            // Cleared only after the queue is empty, so the next DoAsync starts a new consumer.
            currentTask = null;
        }
    }

    public class SequentialUniTaskQueue<T>
    {
        public delegate UniTask<T> CreateTask();

        private readonly Queue<CreateTask> taskCreatorQueue = new Queue<CreateTask>();
        private CreateTask currentTask;
        private readonly Subject<Tuple<CreateTask, T>> onTaskCompleted = new Subject<Tuple<CreateTask, T>>();

        public async UniTask DoAsync(CreateTask createUniTask)
        {
            taskCreatorQueue.Enqueue(createUniTask);
            var completion = onTaskCompleted.Where(t => t.Item1 == createUniTask).ToUniTask(true);
            if (currentTask == null) ConsumeQueuedTasks();
            await completion;
        }

        private async UniTaskVoid ConsumeQueuedTasks()
        {
            // A second consumer would run tasks concurrently and break the ordering.
            if (currentTask != null) throw new System.InvalidOperationException();

            Debug.Log("Start consume queue");
            while (taskCreatorQueue.Any())
            {
                Debug.Log("Start");

                currentTask = taskCreatorQueue.Dequeue();
                try
                {
                    var result = await currentTask();
                    Debug.Log("Completed");
                    onTaskCompleted.OnNext(new Tuple<CreateTask, T>(currentTask, result));
                }
                catch (System.Exception e)
                {
                    // A failed task is logged, and the loop goes on to the next one without
                    // emitting its completion.
                    Debug.LogException(e);
                }
            }

            currentTask = null;
        }
    }
}
