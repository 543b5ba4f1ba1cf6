/*
 * Holds the shinen data table and plays one entry's event script by id. Playback locks player
 * input and freezes the game sequence, then waits and fades the dialog in. It then loads the
 * entry's script asset and hands it to the event script player. A finally block releases the
 * asset, fades out and unfreezes, so this cleanup also runs when loading or playback throws.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using JalneNix.Ixrolor;
using Ixrolor;
using Ixrolor.Dialog;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalneNix
{
    public class ShinenSystem : ISubsystem
    {
        public ShinenData Data { get; }

        public ShinenSystem(ShinenData data)
        {
            Data = data;
        }

        public void RegisterSystem()
        {
            this.Register();
        }

        public void InitializeSystem()
        {
            // 何もしない
        }

        public void DisposeSystem()
        {
            // 何もしない
        }

        /// <summary>
        /// 神贄イベントを実行する
        /// </summary>
        /// <param name="runtimeReferenceScene"> runtimeReferenceScene の曖昧参照を解決するシーン. 既に曖昧参照が解決できないものが含まれていると解決できない場合があるため, できる限りDDOLなどの空のシーンを与えることが望ましい. </param>
        public async UniTask PlayShinenEventAsync(string shinenId, Scene runtimeReferenceScene)
        {
            // An unknown id throws ArgumentException before any lock or freeze is taken, so
            // nothing needs undoing. If ids repeat, the first match wins.
            var info = Data.Shinens.FirstOrDefault(s => s.id == shinenId);
            if (info == null)
                throw new ArgumentException();

            var playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            var timeManager = SubsystemManager.GetSystem<TimeManager>();
            
            // This is a using declaration, so the lock is released only when the method exits,
            // after the finally block has faded out and unfrozen, and also on exceptions.
            using var operationLocker = playerSystem.CurrentPlayerSubject.PlayerOperationLocker.Lock();
            
            timeManager.FreezeGameSequence(nameof(ShinenSystem));

            // The delays use unscaled time because the freeze sets Time.timeScale to 0 on
            // TimeManager's next LateUpdate, and scaled delays would then never finish.
            await UniTask.Delay(TimeSpan.FromSeconds(0.5f),  DelayType.UnscaledDeltaTime, PlayerLoopTiming.PreLateUpdate);
            
            // The fade's completion callback is empty, so the fixed delay after it is what paces
            // the sequence.
            JalneNixEventScriptPlayer.Instance.GetModule<DialogModule>().Fade.In(0.5f, () => { });
            
            await UniTask.Delay(TimeSpan.FromSeconds(1f),  DelayType.UnscaledDeltaTime, PlayerLoopTiming.PreLateUpdate);
            
            var scriptAssetRef = info.eventScript;

            var loadingHandle = scriptAssetRef.LoadAssetAsync();

            try
            {
                var scriptAsset = await loadingHandle;

                await JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(scriptAsset)
                {
                    SceneForRuntimeReference = runtimeReferenceScene,
                    FreezeGameSequence = true,
                });
            }
            finally
            {
                // Release comes first even if playback threw. The freeze is lifted last, under the
                // same requester name used to take it.
                scriptAssetRef.ReleaseAsset();

                await UniTask.Delay(TimeSpan.FromSeconds(0.5f),  DelayType.UnscaledDeltaTime, PlayerLoopTiming.PreLateUpdate);
            
                JalneNixEventScriptPlayer.Instance.GetModule<DialogModule>().Fade.Out(0.5f, () => { });
            
                await UniTask.Delay(TimeSpan.FromSeconds(1f),  DelayType.UnscaledDeltaTime, PlayerLoopTiming.PreLateUpdate);

                timeManager.UnfreezeGameSequence(nameof(ShinenSystem));
            }
        }
    }
}
