/*
 * Runs asynchronous jobs one at a time in the order they are submitted. DoAsync queues a factory,
 * waits for the completion entry that names it, and starts the consumer loop if nothing is
 * running. The loop creates each task only when its turn comes, awaits it, and publishes the
 * factory with any error through a subject. currentTask doubles as the busy flag: it stays set
 * until the queue is empty, so calls made while a job runs are only queued and picked up by the
 * same loop. The generic form does the same and also carries each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace Seldemex.Utilities
{
    public class SequentialUniTaskQueue
    {
        public delegate UniTask CreateTask();

        private readonly Queue<CreateTask> taskCreatorQueue = new Queue<CreateTask>();
        private CreateTask currentTask;
        private readonly Subject<Tuple<CreateTask, Exception>> onTaskCompleted = new Subject<Tuple<CreateTask, Exception>>();

        public async UniTask DoAsync(CreateTask createUniTask)
        {
            taskCreatorQueue.Enqueue(createUniTask);
            // The filtered wait is set up before the loop starts, so a job that finishes
            // synchronously still reaches its waiter. Matching is by delegate equality, so two
            // equal factories are both answered by the first completion.
            var completion = onTaskCompleted.Where(t => t.Item1 == createUniTask).ToUniTask(true);
            if (currentTask == null) ConsumeQueuedTasks();
            var done = await completion;
            // Rethrows the job's exception to this caller with its original stack trace.
            if (done.Item2 != null) ExceptionDispatchInfo.Capture(done.Item2).Throw();
        }

        private async UniTaskVoid ConsumeQueuedTasks()
        {
            if (currentTask != null) throw new System.InvalidOperationException();

            while (taskCreatorQueue.Any())
            {
                currentTask = taskCreatorQueue.Dequeue();
                Exception error = null;
                try
                {
                    await currentTask();
                }
                catch (System.Exception e)
                {
                    // The error is caught so the loop carries on with the next job; the published
                    // entry hands it to the waiter.
                    error = e;
                }
                onTaskCompleted.OnNext(new Tuple<CreateTask, Exception>(currentTask, error));
            }

            currentTask = null;
        }
    }

    public class SequentialUniTaskQueue<T>
    {
        public delegate UniTask<T> CreateTask();

        private readonly Queue<CreateTask> taskCreatorQueue = new Queue<CreateTask>();
        private CreateTask currentTask;
        private readonly Subject<Tuple<CreateTask, T, Exception>> onTaskCompleted = new Subject<Tuple<CreateTask, T, Exception>>();

        public async UniTask DoAsync(CreateTask createUniTask)
        {
            taskCreatorQueue.Enqueue(createUniTask);
            var completion = onTaskCompleted.Where(t => t.Item1 == createUniTask).ToUniTask(true);
            if (currentTask == null) ConsumeQueuedTasks();
            var done = await completion;
            if (done.Item3 != null) ExceptionDispatchInfo.Capture(done.Item3).Throw();
        }

        private async UniTaskVoid ConsumeQueuedTasks()
        {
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
                    onTaskCompleted.OnNext(new Tuple<CreateTask, T, Exception>(currentTask, result, null));
                }
                catch (System.Exception e)
                {
                    // A failed task is logged and its error is passed to its waiter; the loop
                    // goes on to the next one.
                    Debug.LogException(e);
                    onTaskCompleted.OnNext(new Tuple<CreateTask, T, Exception>(currentTask, default(T), e));
                }
            }

            currentTask = null;
        }
    }
}
