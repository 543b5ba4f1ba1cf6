/*
 * A circuit activator whose active state flips when a friendly attack hits it, and which can
 * restore that state from the save system's game context when it initializes. The logic-graph
 * input and output read and write the same IsActive flag.
 */
using Cysharp.Threading.Tasks;
using LogicGraphs;
using JalneNix.Circuit;
using JalneNix.Interaction;
using JalneNix.MainSystems.Save;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalneNix.Objects
{
    public class AttackSwitch : CircuitDefaultActivator, IDamageable, ILogicGraphInputSource, ILogicGraphOutputTarget, IEventSystemHandler
    {
        [SerializeField] private ObjectId objectId;
        [SerializeField] private bool saveState;
        /// <summary>
        /// Save key for the active flag; objects with the same objectId share one saved state.
        /// </summary>
        private string IsActiveKey => $"{objectId}/IsActive";

        public float HP { get; } = 1f;
        public EffectStateMask Effects { get; }

        public override async UniTask Initialize()
        {
            // The saved value is applied only after base initialization finishes, and it defaults
            // to false when no entry exists.
            await base.Initialize();
            if (saveState)
            {
                var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                IsActive = saveSystem.GameContext.GetBool(IsActiveKey, false);
            }
        }

        public bool Attack(Attack attack)
        {
            if (attack.OwnerEntityType == EntityType.Friend)
            {
                IsActive = !IsActive;

                InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);
                if (saveState)
                {
                    var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                    saveSystem.GameContext.SetBool(IsActiveKey, IsActive);
                }
            }

            // Returns true for every attack, including ones from non-friendly owners that leave
            // the state unchanged.
            return true;
        }

        public bool FetchLogicState()
        {
            return IsActive;
        }

        public void ApplyLogicState(bool value, bool isStateRestoration)
        {
            // Sets the state without writing it to the save system, unlike Attack.
            IsActive = value;
        }
    }
}
