/*
 * A touch-triggered save station. Acting on it refills the player's HP, records this object as the
 * saving point, and starts an automatic save without waiting for it. It also plays a particle
 * effect and a Wwise event. Its emission glow follows SaveUnitIO.IsBusyForSaving: while a save is
 * busy it is held at the value captured in Start, and once the save is no longer busy it is
 * animated down to zero.
 */
using AK.Wwise;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using JalneNix.Operation;
using UniRx;
using UnityEngine;
using InstAnime;

using JalneNix.Effects;
using Event = AK.Wwise.Event;

namespace JalneNix.Objects
{
    public class SaveMonument : MonoBehaviour, IActable, ILoggerSubject
    {

        /// <summary>
        /// Only the two trigger flags are set; every other ActionInfo field keeps its default.
        /// </summary>
        public ActionInfo ActionInfo { get; } = new ActionInfo()
        {
            TriggedByButton = false,
            TriggedByTouch = true
        };

        [SerializeField]
        private ParticleSystem chargeEffect;
        [SerializeField]
        private Event evActivate;
        private InstantAnimator<float> emissionFadeOut;
        private NormalMappedSpriteMaterialController controller;

        private void Start()
        {
            controller = new NormalMappedSpriteMaterialController(gameObject, true);

            // AddTo ties the animator, and the subscription below, to this component's lifetime.
            emissionFadeOut =
                new InstantAnimator<float>(v => { controller.EmissionMultiplier = v; }).AddTo(this);

            var defaultEmissionMultiplier = controller.EmissionMultiplier;

            SaveUnitIO.IsBusyForSaving.Subscribe(isBusy =>
            {
                if (isBusy)
                {
                    emissionFadeOut.CancelCurrentAnimation();
                    controller.EmissionMultiplier = defaultEmissionMultiplier;
                }
                else
                {
                    emissionFadeOut.AnimateAsync<EPow5Out>(from: controller.EmissionMultiplier, to: 0).Forget();
                }
            }).AddTo(this);
        }

        public void Act()
        {
            // A request made while a save is running is logged and dropped, with no HP change and
            // no effects.
            if (SaveUnitIO.IsBusyForSaving.Value)
            {
                ODebug.Log(this, $"A saving request issued but {nameof(SaveUnitIO)} is busy for saving.", null);
                return;
            }

            var system = SubsystemManager.GetSystem<SaveSystem>();
            system.GameContext.s_PlayerInfo.PlayerHP += system.GameContext.s_PlayerInfo.PlayerMaxHP;
            system.Current.GameContext.s_PlayerInfo.SavingPoint =
                gameObject.scene.name + "/" + gameObject.name;

            system.SaveCurrentAsAuto().Forget();

            chargeEffect.Play();
            evActivate.Post(gameObject);
        }

        public string LoggerName => nameof(SaveMonument);
    }
}
