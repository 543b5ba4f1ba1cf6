/*
 * Describes one action an object offers the player: its verb, the act key that triggers it,
 * whether button, touch or awake triggers it, a priority, a trigger object and a layer bitmask.
 * IsTrigged tests that mask against the player's operation state, and ActionInfoLayerMask.GetMask
 * builds such masks from layer values.
 */
using UnityEngine;

namespace JalneNix.Operation
{
    [System.Serializable]
    public class ActionInfo
    {
        /// <summary>
        /// Preset for possession: verb Possess on act key 2, triggered by button only, priority 0.
        /// </summary>
        public static readonly ActionInfo PossessableDefaultActionInfo = new ActionInfo
        {
            Key = 2,
            Verb = "Possess",
            TriggedByButton = true,
            TriggedByTouch = false,
            TriggedOnAwake = false,
            Priority = 0,
        };

        [SerializeField] public string Verb;

        [SerializeField] public int Key = 1;

        [SerializeField] public bool TriggedByTouch;
        [SerializeField] public bool TriggedByButton = true;
        [SerializeField] public bool TriggedOnAwake;
        [SerializeField] public int Priority;
        [SerializeField] public GameObject Trigger;
        [System.NonSerialized] public bool IsActive = true;
        /// <summary>
        /// Defaults to bit 0 alone, so a new ActionInfo is triggered only in the DefaultBody state.
        /// </summary>
        [SerializeField] public ActionInfoLayerMask Layers = new ActionInfoLayerMask() { Value = 1 };

        public IActable Actable;

        public bool IsTrigged(PlayerSubject.PlayerOperationStateType playerOperationStateType)
        {
            switch (playerOperationStateType)
            {
                case PlayerSubject.PlayerOperationStateType.None:
                    return false;
                case PlayerSubject.PlayerOperationStateType.DefaultBody:
                    // Each state tests its own bit: DefaultBody bit 0 (1), DefaultGhost bit 1 (2),
                    // Possessing bit 2 (4). A Value of 5 therefore triggers in DefaultBody and
                    // Possessing only.
                    return (Layers.Value & 1) != 0;
                case PlayerSubject.PlayerOperationStateType.DefaultGhost:
                    return (Layers.Value & 2) != 0;
                case PlayerSubject.PlayerOperationStateType.Possessing:
                    return (Layers.Value & 4) != 0;
            }

            return false;
        }
    }
    
    [System.Serializable]
    public struct ActionInfoLayerMask
    {
        [SerializeField] public int Value;

        public static int GetMask(params ActionInfoLayer[] layers)
        {
            int mask = 0;
            foreach (var layer in layers)
            {
                var bitValue = (int)layer;
                // Each layer's integer value is used as a bit index, so layers 0 and 2 give 1 | 4
                // = 5. A repeated layer leaves the mask unchanged, and a call with no layers
                // returns 0.
                mask |= (1 << bitValue);
            }

            return mask;
        }
    }
}
