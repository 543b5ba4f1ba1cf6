/*
 * Logic object toggled by attacks: a hit from an allowed side (friends by default, enemies only if
 * enabled) flips IsActive and spawns a hit effect.
 */
using JalneNix.Interaction;
using UnityEngine;
using UnityEngine.Assertions;

namespace JalneNix.LogicGraphs
{
    [RequireComponent(typeof(LogicObjectIndicator))]
    public class LGAttackSwitch : LogicObject, IDamageable
    {
        [SerializeField]
        private bool acceptFriend = true;

        [SerializeField]
        private bool acceptEnemy = false;

        public float HP => 1f;
        public EffectStateMask Effects { get; }

        public bool Attack(Attack attack)
        {
            if ((attack.OwnerEntityType == EntityType.Friend && acceptFriend)
                | (attack.OwnerEntityType == EntityType.Enemy && acceptEnemy))
            {
                IsActive = !IsActive;
                InteractionEffectSpawner.Instance.SpawnHitEffect(this.transform.position);
            }

            // Returns true even when the attack is ignored.
            return true;
        }
    }
}
