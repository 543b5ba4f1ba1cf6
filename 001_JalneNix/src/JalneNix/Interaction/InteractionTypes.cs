/*
 * Interaction types: effect state and entity kinds, plus a damage contract with HP, effects and an
 * Attack that returns a bool.
 */
namespace JalneNix.Interaction
{
    public enum EffectStateType
    {
        Poison
    }

    public enum EntityType
    {
        None,
        Friend,
        Enemy,
        Neutral
    }

    public interface IDamageable
    {
        float HP { get; }
        EffectStateMask Effects { get; }
        bool Attack(Attack attack);
    }
}
