/*
 * Plays a shinen sequence for a field object when it is acted on. The sequence is an optional
 * intro event script, then the shinen event from ShinenSystem for shinenId, then an optional outro
 * script. Each step is awaited in turn and scoped to this object's scene, and the intro can veto
 * the middle step through its seeShinen temporary variable.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Ixrolor;
using UnityEngine;
using JalneNix.Operation;
using UniRx;

namespace JalneNix.Ixrolor
{
    public class FieldShinen : MonoBehaviour, JalneNix.Operation.IActable, IInitializable, ILoggerSubject
    {
        [SerializeField]
        string shinenId;
        [SerializeField]
        EventScriptAsset introEvent;
        [SerializeField]
        EventScriptAsset outroEvent;
        
        [SerializeField]
        ActionInfo actionInfo;
        public ActionInfo ActionInfo => actionInfo;

        EventScriptAsset loadedEvent;

        public void Act()
        {
            // Act does not wait, so the sequence keeps running after it returns.
            PlayAsync().Forget();
        }

        public UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }

        public async UniTask PlayAsync()
        {
            // Stays true when there is no intro, so the shinen event always plays in that case;
            // with an intro, whatever TryGetValue writes here decides it.
            bool seeShinenVariable = true;

            if (introEvent)
            {
                var context = await JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(introEvent)
                {
                    SceneForRuntimeReference = gameObject.scene
                });

                context.TemporaryVariables.TryGetValue("seeShinen", out seeShinenVariable);
            }

            if (seeShinenVariable)
            {
                // 心眼イベントを再生
                await SubsystemManager.GetSystem<ShinenSystem>().PlayShinenEventAsync(shinenId, gameObject.scene);
            }

            if (outroEvent)
            {
                await JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(outroEvent)
                {
                    SceneForRuntimeReference = gameObject.scene
                });
            }
        }
        public string LoggerName => "FieldShinen";
    }
}
