/*
 * Keeps the Discord activity in step with the primary area. It waits until MainSystem exists and
 * reaches Initialized. It then shows the primary area if it is already ready, and updates the
 * activity each time AreaSystem reports a new primary area ready. The waiting steps are cancelled
 * when this object is destroyed.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using JalneNix.DiscordIntegration;
using JalneNix.MainSystems;

namespace JalneNix
{
    public class DiscordActivityUpdater : MonoBehaviour
    {
        private void Start()
        {
            Initialize(this.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTaskVoid Initialize(CancellationToken ct)
        {
            // Uses Unity's object truthiness, so the wait ends only once an instance exists and
            // has not been destroyed.
            await UniTask.WaitUntil(() => MainSystem.Instance, cancellationToken:ct);
            if (MainSystem.Instance.Status.Value != MainSystemStatus.Initialized)
            {
                // Completes on the first Initialized value the status stream emits.
                await MainSystem.Instance.Status.Where(s => s == MainSystemStatus.Initialized).ToUniTask(true,
                    ct);
            }
            var areaSystem = SubsystemManager.GetSystem<AreaSystem>();
            if (areaSystem.Primary != null
                && areaSystem.Primary.CurrentState == AreaSystem.AreaState.Ready
                && areaSystem.Primary.Initializer)
            {
                var initializer = areaSystem.Primary.Initializer;
                SetArea(initializer.AreaName, initializer.AreaNameCaption);
            }
            // The check above covers an area that was ready before this point; this subscription
            // covers areas that become ready later.
            areaSystem.OnPrimaryAreaReady.Subscribe((e) =>
            {
                if (e.Initializer) SetArea(e.Initializer.AreaName, e.Initializer.AreaNameCaption);
            });
        }

        private void SetArea(string area, string caption)
        {
            DiscordIntegration.DiscordIntegration.SetActivity(area, caption);
        }
    }
}
