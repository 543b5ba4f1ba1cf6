/*
 * Panel that shows the name and icon of the body the player currently possesses and passes that
 * body's operation guide to UIOperationGuide. After the main system is initialized, each non-null
 * change of body starts a refresh that slides the panel out to the right, swaps its content and
 * slides it back in. A new refresh cancels the running one.
 */
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.Operation;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace JalneNix.UI
{
    public class UIPossessableInfo : MonoBehaviour
    {
        [SerializeField] private UpdateMode updateMode = UpdateMode.Unscaled;
        [SerializeField] private UIOperationGuide uiOperationGuide;
        [SerializeField] private RectTransform container;
        [SerializeField] private Text displayNameText;
        [SerializeField] private Image iconImage;

        [SerializeField] private float shiftSpeed = 500f;

        private float DeltaTime => updateMode.GetDeltaTime();
        private float Time => updateMode.GetTime();

        public IPossessableInfo CurrentInfo { get; private set; }

        private System.IDisposable displayNameSubscription;

        private void Start()
        {
            // Init runs now, or later once the status becomes Initialized.
            if (MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
            {
                Init();
            }
            else
            {
                MainSystem.Instance.Status
                    .Where(s => s == MainSystemStatus.Initialized)
                    .Subscribe(_ =>
                    {
                        Init();
                    })
                    .AddTo(this);
            }
        }

        private void Init()
        {
            var playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
            var player = playerSystem.CurrentPlayerSubject;

            player.OnCurrentPossessableChanged
                .Where(p => p != null)
                .Subscribe(p =>
                {
                    SetPossessableInfo(p.PossessableInfo);
                })
                .AddTo(this);

            // Applies the body possessed at start, which may be null; a null info clears the guide
            // and leaves the panel stowed.
            SetPossessableInfo(player.CurrentBody?.PossessableInfo);
        }

        private void SetPossessableInfo(IPossessableInfo info)
        {
            CurrentInfo = info;
            uiOperationGuide.SetGuide(info?.Guide);
            Refresh();
        }

        private CancellationTokenSource cancelRefresh;

        private void Refresh()
        {
            cancelRefresh?.Cancel();
            cancelRefresh = new CancellationTokenSource();
            InternalRefresh(cancelRefresh.Token).Forget();
        }

        private async UniTaskVoid InternalRefresh(CancellationToken ct)
        {
            var origPivot = container.pivot;
            var containterWidth = container.sizeDelta.x;
            var origAnchoredPosition = container.anchoredPosition;
            var p = origAnchoredPosition;

            // 右端に収納
            if (origPivot.x > 0.5f)
            {
                // With a right pivot, anchoredPosition marks the right edge, so switching to a
                // left pivot and subtracting the width keeps the panel in place. Example: width
                // 300 at x 0 becomes x -300, and sliding at 500 px/s to 0 takes 0.6 s. A pivot
                // already on the left means an earlier refresh was cut off, and its position is
                // kept.
                origPivot.x = 0;
                container.pivot = origPivot;
                p.x -= containterWidth;
                p.x = Mathf.Min(p.x, 0f);
            }

            // 右に流していく
            while (p.x < 0f)
            {
                p.x += shiftSpeed * DeltaTime;
                p.x = Mathf.Min(p.x, 0f);
                container.anchoredPosition = p;
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }

            // 情報
            if(CurrentInfo == null)
            {
                return;
            }

            // The previous name subscription is dropped so that only the current info writes the
            // text.
            displayNameSubscription?.Dispose();

            displayNameSubscription = CurrentInfo.DisplayName.Subscribe(t =>
            {
                displayNameText.text = t;
            });

            // Unity's bool check on the sprite; with no icon, the image is made transparent rather
            // than disabled.
            if(CurrentInfo.Icon)
            {
                iconImage.color = Color.white;
                iconImage.sprite = CurrentInfo.Icon;
            }
            else
            {
                iconImage.color = Color.clear;
            }

            // 移動ぶんレイアウトが更新されるまで1フレーム待つ
            await UniTask.Yield(PlayerLoopTiming.Update, ct);

            // 縦横サイズは移動ぶんで変化しないはず
            containterWidth = container.sizeDelta.x;
            // Back to a right pivot; adding the new width keeps the panel in place, and it then
            // slides left until x is 0.
            origPivot.x = 1f;
            container.pivot = origPivot;
            p.x += containterWidth;
            p.x = Mathf.Max(p.x, 0f);

            while(p.x > 0f)
            {
                p.x -= shiftSpeed * DeltaTime;
                p.x = Mathf.Max(p.x, 0f);
                container.anchoredPosition = p;
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }
        }

        private void OnDestroy()
        {
            displayNameSubscription?.Dispose();
        }
    }
}
