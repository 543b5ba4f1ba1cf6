/*
 * Carries the data for one hit from an attacker to the IDamageable targets it strikes: the owner
 * object, power, an effect bitmask and the owner's entity type.
 */
using UnityEngine;

namespace JalneNix.Interaction
{
    public class Attack
    {
        public GameObject Owner { get; set; }
        public float Power { get; set; }
        public EffectStateMask Effects { get; set; }
        public EntityType OwnerEntityType { get; set; }
    }
}
