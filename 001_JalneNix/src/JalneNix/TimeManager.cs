/*
 * Drives Time.timeScale every LateUpdate from two sources: a set of named freeze requests and a
 * stop countdown. While any freeze is held, the scale is 0. Otherwise a positive stop timer also
 * forces 0 while counting down in unscaled time, and after that the scale returns to
 * DefaultTimeScale. TimeManagerFreezeSession wraps one freeze request in an IDisposable.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace JalneNix
{
    public class TimeManager : ISubsystem
    {
        public float DefaultTimeScale { get; set; } = 1f;
        public bool IsGameSequenceFreezed { get; private set; }
        private float StopTimerInGameSequence;
        
        private float CurrentTimeScale = 1;

        private readonly List<string> GameSequenceRequests = new List<string>();
        private IDisposable lateUpdateSubscription;

        private void LateUpdate()
        {
            UpdateTimeScale(true);
        }

        public void RegisterSystem()
        {
            this.Register();
            
        }

        public void InitializeSystem()
        {
            CurrentTimeScale = DefaultTimeScale;
            
            // Updates start only here, so requests made before initialization take effect on the
            // first LateUpdate after it.
            lateUpdateSubscription = Observable.EveryLateUpdate().Subscribe(_ => LateUpdate());
        }

        public void DisposeSystem()
        {
            lateUpdateSubscription?.Dispose();
            
            // Disposal restores a scale of 1, not DefaultTimeScale.
            Time.timeScale = 1f;
        }

        private void UpdateTimeScale(bool withFrameAdvance)
        {
            if (!IsGameSequenceFreezed)
            {
                if (StopTimerInGameSequence > 0)
                {
                    // The timer counts down only while no freeze is held, and only on
                    // frame-advancing calls. A 2 s stop requested during a freeze therefore still
                    // lasts 2 unfrozen seconds. The scale also stays 0 on the frame the timer
                    // crosses zero.
                    if (withFrameAdvance) StopTimerInGameSequence -= Time.unscaledDeltaTime;
                    CurrentTimeScale = 0;
                }
                else
                    CurrentTimeScale = DefaultTimeScale;
            }
            else
            {
                CurrentTimeScale = 0;
            }

            Time.timeScale = CurrentTimeScale;
        }

        public void FreezeGameSequence(string requesterHandle)
        {
            // Requests form a set of names. Freezing twice with one handle needs only one
            // unfreeze, but each distinct handle must be released.
            if (!GameSequenceRequests.Contains(requesterHandle))
            {
                GameSequenceRequests.Add(requesterHandle);
            }

            UpdateFreezeState();
        }

        public void UnfreezeGameSequence(string requesterHandle, bool immediatelyApply = false)
        {
            if (GameSequenceRequests.Contains(requesterHandle))
            {
                GameSequenceRequests.Remove(requesterHandle);
            }

            UpdateFreezeState();
            
            // Without immediatelyApply, the new scale waits for the next LateUpdate. With it, the
            // scale is set now and no stop-timer time is consumed.
            if(immediatelyApply) UpdateTimeScale(false);
        }

        private void UpdateFreezeState()
        {
            if (GameSequenceRequests.Count > 0)
            {
                IsGameSequenceFreezed = true;
            }
            else
            {
                IsGameSequenceFreezed = false;
            }
        }

        public void ForceUnfreezeGameSequence(bool immediatelyApply = false)
        {
            GameSequenceRequests.Clear();
            UpdateFreezeState();
            if(immediatelyApply) UpdateTimeScale(false);
        }

        public void UnstopInGameSequence()
        {
            StopTimerInGameSequence = 0;
        }

        public void RequestStopInGameSequence()
        {
            // float.MaxValue keeps the stop until UnstopInGameSequence or a request that is
            // allowed to shorten it.
            StopTimerInGameSequence = float.MaxValue;
        }

        public void RequestStopInGameSequence(float second, bool allowShortenCurrentStop = false)
        {
            // By default a request can only lengthen the stop. For example, with 0.3 s remaining,
            // a 0.1 s request leaves 0.3 s. With allowShortenCurrentStop, the value replaces it
            // outright.
            if (allowShortenCurrentStop)
            {
                StopTimerInGameSequence = second;
            }
            else if (second > StopTimerInGameSequence)
            {
                StopTimerInGameSequence = second;
            }
        }

        public void RequestStopInGameSequenceAdditive(float second)
        {
            // Adds to whatever remains, which can be slightly negative after a countdown. For
            // example, -0.01 plus 0.5 gives 0.49.
            StopTimerInGameSequence += second;
        }
    }

    public class TimeManagerFreezeSession : IDisposable
    {
        private readonly string handle;
        
        public TimeManagerFreezeSession(string requesterHandle)
        {
            handle = requesterHandle;
            // The freeze starts at construction. Two sessions with the same handle share one
            // request, so disposing either one lifts it.
            SubsystemManager.GetSystem<TimeManager>().FreezeGameSequence(handle);
        }

        public void Dispose()
        {
            SubsystemManager.GetSystem<TimeManager>().UnfreezeGameSequence(handle);
        }
    }
}
