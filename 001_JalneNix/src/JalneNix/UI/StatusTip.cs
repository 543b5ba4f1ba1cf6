/*
 * Mirrors the player's SP and HP as rows of tip objects on the HUD. It beeps when SP tips turn off
 * and plays a sound when HP tips turn on. Each new context from the HUD replaces the subscription
 * to its player info, and every change redraws the meters.
 */
using JalneNix.MainSystems.Save;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class StatusTip : MonoBehaviour
    {
        [SerializeField] private AudioSource SPBeepSource;
        
        [SerializeField]
        private AudioClip SPBeep;

        [SerializeField]
        HUDManager _HUDManager;

        public GameContext CurrentContext = null;

        [SerializeField] private GameObject[] SoulMeterTips;
        [SerializeField] private GameObject[] SoulMeterEmptyTips;
        [SerializeField] private GameObject[] HPMeterTips;
        [SerializeField] private GameObject[] HPMeterEmptyTips;

        System.IDisposable CurrentSubscription;

        [SerializeField]
        AudioSource HPUpSoundSource;
        [SerializeField]
        AudioClip HPUpSound;

        // Start is called before the first frame update
        void Start()
        {
            _HUDManager.UpdateContext.Subscribe(a =>
            {
                CurrentContext = a;
                UpdateContext();
                UpdateUI();
            });
            
        }

        void UpdateContext()
        {
            // Dropping the old subscription stops a previous context from redrawing the meters.
            CurrentSubscription?.Dispose();
            CurrentSubscription = CurrentContext.s_PlayerInfo.OnValueChanged.Subscribe(PlayerInfo => UpdateUI());
        }

        void UpdateUI()
        {

            bool spTipDisabled = false;
            
            for (int i = 0; i < SoulMeterTips.Length; i++)
            {
                var oldState = SoulMeterTips[i].activeSelf;
                // Tip i is on when i is below the SP value, so SP 3 lights tips 0 to 2.
                var nextState = i < CurrentContext.s_PlayerInfo.PlayerSP;
                SoulMeterTips[i].SetActive(nextState);
                if (oldState && !nextState)
                {
                    spTipDisabled = true;
                }
            }

            if (spTipDisabled)
            {
                const int EmptySPTipCount = 4;
                const float BeepPitchMax = 1.5f;
                const float BeepPitchMin = 1.0f;
                // Pitch rises as SP falls toward zero. SP 4 or more gives 1.0, SP 3 gives 1.125,
                // and SP 0 gives 1.5.
                var beepPitch = Mathf.Lerp(BeepPitchMin, BeepPitchMax,
                    Mathf.Max((-CurrentContext.s_PlayerInfo.PlayerSP + EmptySPTipCount) / (float)EmptySPTipCount, 0));
                SPBeepSource.pitch = beepPitch;
                SPBeepSource.PlayOneShot(SPBeep);
            }

            for (int i = 0; i < SoulMeterEmptyTips.Length; i++)
            {
                // With max SP 6 and SP 2, empty tips 0 to 3 are on.
                SoulMeterEmptyTips[i].SetActive(i < CurrentContext.s_PlayerInfo.PlayerMaxSP - CurrentContext.s_PlayerInfo.PlayerSP);
            }

            var hpIsIncreased = false;
            for (int i = 0; i < HPMeterTips.Length; i++)
            {
                var oldState = HPMeterTips[i].activeSelf;
                var nextState = i < CurrentContext.s_PlayerInfo.PlayerHP;
                HPMeterTips[i].SetActive(nextState);
                // Because this compares with the prior active state, the first redraw can play the
                // sound too, depending on which tips were active in the scene.
                if(!oldState && nextState)
                {
                    hpIsIncreased = true;
                }
            }

            if (hpIsIncreased && HPUpSoundSource && HPUpSound)
            {
                HPUpSoundSource.PlayOneShot(HPUpSound);
            }

            for (int i = 0; i < HPMeterEmptyTips.Length; i++)
            {
                // Unlike the SP empty tips, these follow max HP itself, not the gap between max HP
                // and current HP.
                HPMeterEmptyTips[i].SetActive(i < CurrentContext.s_PlayerInfo.PlayerMaxHP);
            }
        }

        void Update()
        {

        }
    }
}
