/*
 * Plays event scripts while pausing gameplay. On start it can freeze the game sequence and always
 * locks player input under a fixed key. On completion or error it unfreezes, unlocks and publishes
 * the finished context. PlayAsync turns that publication into an awaitable result, and script
 * variables are stored in the save system's game context.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Ixrolor;
using UniRx;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    public class JalneNixEventScriptPlayer : EventScriptPlayer<JalneNixEventPlayingOption>
    {
        /// <summary>
        /// Set by the first instance whose Start runs; later instances leave it unchanged.
        /// </summary>
        public static JalneNixEventScriptPlayer Instance { get; private set; }

        private static readonly string playerOperationLockKey =
            "JalneNix.Ixrolor.JalneNixEventScriptPlayer.PlayEvent";

        private PlayerSystem playerSystem;
        /// <summary>
        /// Subsystems are looked up once on first use and then cached.
        /// </summary>
        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }

        private SaveSystem saveSystem;
        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem is null)
                {
                    saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                }

                return saveSystem;
            }
        }

        private TimeManager timeManager;
        protected TimeManager TimeManager
        {
            get
            {
                if (timeManager is null)
                {
                    timeManager = SubsystemManager.GetSystem<TimeManager>();
                }

                return timeManager;
            }
        }

        public override IScriptVariablesDatabase ScriptVariablesDatabase => SaveSystem.GameContext.s_ScriptVariables;

        protected override void Start()
        {
            if (!Instance)
            {
                Instance = this;
            }
        }

        public async UniTask<EventExecutionContext> PlayAsync(JalneNixEventPlayingOption option)
        {
            // The completion task is created before Play, so a completion raised during Play
            // itself is not missed; it resolves on the first context published.
            var task = OnCompleted.ToUniTask(true);
            Play(option);
            return await task;
        }

        private Subject<EventExecutionContext> OnCompleted { get; } = new Subject<EventExecutionContext>();

        protected override void OnPlayEvent(EventExecutionContext context, JalneNixEventPlayingOption option)
        {
            if (option.FreezeGameSequence)
            {
                TimeManager.FreezeGameSequence("EventScriptPlayer");
            }

            // The flag reads false on an event's first play and true once the key already exists,
            // so scripts can branch on repeat plays.
            if (!context.EventVariables.HasKey("!__alreadyPlayed"))
            {
                context.EventVariables.SetValue("!__alreadyPlayed", false);
            }
            else
            {
                context.EventVariables.SetValue("!__alreadyPlayed", true);
            }

            PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Lock(playerOperationLockKey);
        }

        protected override void OnCompleteEvent(EventExecutionContext context, JalneNixEventPlayingOption option)
        {
            // Unfreezes regardless of FreezeGameSequence. Both this path and the error path
            // publish the context, so PlayAsync resolves either way.
            TimeManager.UnfreezeGameSequence("EventScriptPlayer", false);
            PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Unlock(playerOperationLockKey);
            OnCompleted.OnNext(context);
        }

        protected override void OnErrorEvent(EventExecutionContext context, JalneNixEventPlayingOption option)
        {
            TimeManager.UnfreezeGameSequence("EventScriptPlayer", false);
            PlayerSystem.CurrentPlayerSubject.PlayerOperationLocker.Unlock(playerOperationLockKey);
            OnCompleted.OnNext(context);
        }
    }
}
