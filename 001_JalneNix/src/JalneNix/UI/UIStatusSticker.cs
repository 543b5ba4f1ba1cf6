/*
 * Connects the HUD manager's game context to the HP and SP stickers. For each new context it
 * subscribes to player info again and passes every update to both stickers. Show and Hide, called
 * as a HUD component, animate only the HP sticker.
 */
using System;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using UniRx;
using UnityEngine;


namespace JalneNix.UI
{
    public class UIStatusSticker : MonoBehaviour, IHUDComponent
    {
        [SerializeField] private HUDManager hudManager;
        [SerializeField] private UIStatusStickerHp hpSticker;
        [SerializeField] private UIStatusStickerSp spSticker;
        private IDisposable currentPlayerInfoSubscription;

        private void Start()
        {
            // AddTo ties this subscription to the component's lifetime. The current context is
            // applied straight after, because a context set before Start would not come through
            // the stream.
            hudManager.UpdateContext.Subscribe(UpdateContext).AddTo(this);
            if (hudManager.CurrentContext != null)
            {
                UpdateContext(hudManager.CurrentContext);
            }
        }

        private void UpdateContext(GameContext context)
        {
            // The previous context's subscription is disposed first, so only one context feeds the
            // stickers.
            currentPlayerInfoSubscription?.Dispose();
            currentPlayerInfoSubscription = context.s_PlayerInfo.OnValueChanged.Subscribe(pi => { UpdateUI(pi); });

            if (context.s_PlayerInfo != null)
            {
                // The current value is pushed at once, so the stickers do not wait for the next
                // change.
                UpdateUI(context.s_PlayerInfo);
            }
        }

        private void UpdateUI(PlayerInfo pi)
        {
            hpSticker.UpdateUI(pi);
            spSticker.UpdateUI(pi);
        }

        private void OnDestroy()
        {
            currentPlayerInfoSubscription?.Dispose();
        }


        public void Show()
        {
            hpSticker.ShowDelayedAsync().Forget();
        }

        public void Hide()
        {
            hpSticker.HideAsync().Forget();
        }
    }
}
