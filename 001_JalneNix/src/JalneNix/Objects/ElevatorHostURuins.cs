using System;
using Cysharp.Threading.Tasks;
using Ixrolor;
using JalneNix.Ixrolor;
using UnityEngine;

namespace JalneNix.Objects
{
    /// <summary>
    /// Gates the Up ride behind a scenario phase. Below that phase, Up inserts a fuse event
    /// instead, and the callback passed with it rides only if the phase has been reached by the
    /// time it runs.
    /// </summary>
    public class ElevatorHostURuins : ElevatorHost
    {
        [SerializeField] private EventScriptAsset needFuseEvent;

        [SerializeField, ScenarioStateSelectorAttribute]
        string needFusePhase;

        public override UniTask Up(bool withPlayerLock = false)
        {
            if (ScenarioState.TryParse(needFusePhase, out var phase))
            {
                if (phase.SourceInGameContext < phase)
                {
                    JalneNixEventScriptPlayer.Instance.CurrentContext.Insert(needFuseEvent, () =>
                    {
                        if (phase.SourceInGameContext >= phase)
                            rm(withPlayerLock).Forget();
                    }, null);

                    // Returns at once, so the caller waits neither for the event nor for a later
                    // ride.
                    return UniTask.CompletedTask;
                }
            }
            else
            {
                Debug.LogWarning("ScenarioStateをパース出来ません");
            }

            return base.Up(withPlayerLock);
        }

        private async UniTask rm(bool withPlayerLock)
        {
            // Calls the base Up directly, so the phase gate is not applied a second time.
            await base.Up(withPlayerLock);
        }
    }
}
