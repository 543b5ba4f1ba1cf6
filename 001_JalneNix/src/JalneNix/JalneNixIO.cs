/*
 * Writes save data to disk through one static queue that handles requests strictly one at a time,
 * in arrival order. Callers get a task that completes when their own write finishes. IOQueue owns
 * the ordering and completion plumbing. SavingQueue supplies the work: it throttles writes based
 * on how many saves happened in the last 30 seconds, then writes the file off the main thread. The
 * queue, the running flag and the record history are shared by every caller of RequestSave.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using UnityEngine;

namespace JalneNix
{
	public static class JalneNixIO
	{
		private static readonly SavingQueue Saving = new SavingQueue();
		
		/// <summary>
		/// Completes when this request's file has been written. If the write throws, the exception
		/// is rethrown to the awaiting caller.
		/// </summary>
		public static async UniTask RequestSave(string path, byte[] data)
		{
			await Saving.Request(new SavingQueueRequest { Path = path, Data = data });
		}

		private class SavingQueue: IOQueue<SavingQueueRequest, bool>
		{
			readonly struct SavingRecord
			{
				public SavingRecord(float time)
				{
					Time = time;
				}

				public float Time { get; }
			}
			
			/// <summary>
			/// Expect this system to allow this interval on avarage in 1 fps.
			/// </summary>
			private static float AverageInterval => 2f;
			/// <summary>
			/// With a 2 s interval this is 0.5 saves per second, the reference rate that the record
			/// count is scaled against.
			/// </summary>
			private static float AverageFreq => 1f / AverageInterval;

			/// <summary>
			/// Sliding window in seconds. Only saves made within it count toward the throttle.
			/// </summary>
			private static float AverageIntervalSpan => 30f;
			
			/// <summary>
			/// Start times of recent saves, oldest first, so pruning only ever needs to look at the
			/// head.
			/// </summary>
			private Queue<SavingRecord> SavingRecords { get; } = new Queue<SavingRecord>();

			protected override async UniTask<bool> ProcessRequest(SavingQueueRequest request)
			{
				// remove outdated records
				while (SavingRecords.Any())
				{
					var peek = SavingRecords.Peek();
					// Records are ordered by time, so the first one still inside the window ends
					// the pruning.
					if (Time.realtimeSinceStartup - peek.Time >= AverageIntervalSpan) SavingRecords.Dequeue();
					else break;
				}

				// calc desire interval with records count.
				if (SavingRecords.Any())
				{
					// Delay in seconds works out to count × 4 / 15. For example, 3 saves in the
					// window give freq = (3 / 30) / 0.5 = 0.2 and a delay of 0.2 × 2 × 2 = 0.8 s,
					// while 15 saves give 4 s.
					float freq = (SavingRecords.Count / AverageIntervalSpan) / AverageFreq;
					Debug.Log($"current interval: {freq * AverageInterval * 2f}");
					await UniTask.Delay(TimeSpan.FromSeconds(freq * AverageInterval * 2f),
						DelayType.Realtime);
				}
				else
				{
					Debug.Log($"current interval: {0}");
				}
				
				// The record is stamped after the delay, so the throttle counts actual write
				// times.
				SavingRecords.Enqueue(new SavingRecord(Time.realtimeSinceStartup));
				
				// The blocking file write runs on the thread pool so the main thread keeps running
				// meanwhile.
				await UniTask.SwitchToThreadPool();
				try
				{
					// Creates any missing parent directory first, so the first save into a new
					// folder does not fail.
					new FileInfo(request.Path).Directory?.Create();
					File.WriteAllBytes(request.Path, request.Data);
				}
				finally
				{
					// Inside finally, so control returns to the main thread even when the write
					// throws. The queue loop and Unity APIs then continue there.
					await UniTask.SwitchToMainThread();
				}

				return true;
			}
		}

		private class SavingQueueRequest : IOQueueRequest<bool>
		{
			public string Path { get; set; }
			public byte[] Data { get; set; }
		}

		/// <summary>
		/// Serializes asynchronous requests. Each entry pairs a request with the completion source
		/// its caller is awaiting.
		/// </summary>
		private abstract class IOQueue<T, TResult> where T: IOQueueRequest<TResult>
		{
			readonly struct RequestEntry
			{
				public T Request { get; }
				public UniTaskCompletionSource<TResult> CompletionSource { get; }

				public RequestEntry(T request, UniTaskCompletionSource<TResult> completionSource)
				{
					Request = request;
					CompletionSource = completionSource;
				}
			}
			
			private readonly Queue<RequestEntry> Requests = new Queue<RequestEntry>();

			protected abstract UniTask<TResult> ProcessRequest(T request);
			private bool IsRunning { get; set; }

			public UniTask Request(T request)
			{
				var source = new UniTaskCompletionSource<TResult>();
				Requests.Enqueue(new RequestEntry(request, source));

				// Only starts a worker when none is active. Requests that arrive while one is
				// running are simply picked up by its loop.
				if(!IsRunning) Run().Forget();

				return source.Task;
			}

			/// <summary>
			/// Drains the queue until it is empty, awaiting each request before taking the next.
			/// This is what keeps writes from overlapping.
			/// </summary>
			private async UniTaskVoid Run()
			{
				if(IsRunning) throw new InvalidOperationException();
				
				// Set before the first await, so any Request made while processing is pending does
				// not start a second loop.
				IsRunning = true;
				
				while (Requests.Any())
				{
					var entry = Requests.Dequeue();
					try
					{
						var result = await ProcessRequest(entry.Request);
						entry.CompletionSource.TrySetResult(result);
					}
					catch (Exception e)
					{
						// A failure only fails that one caller's task. The loop carries on with
						// the remaining requests.
						entry.CompletionSource.TrySetException(e);
					}
				}
				IsRunning = false;
			}
		}

		private abstract class IOQueueRequest<TResult>
		{
			
		}
	}
}
