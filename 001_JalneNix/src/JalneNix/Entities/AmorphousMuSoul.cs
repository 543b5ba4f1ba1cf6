/*
 * An AI soul that steers its AmorphousMu body toward the player's default body. On Initialize it
 * caches the player's GameObject through PlayerSystem and possesses defaultBody. Each frame after
 * that, it sends the unit vector from the body to that player as horizontal and vertical axes.
 * While the target is missing or destroyed, it looks it up again every frame and sends no input.
 */
using JalneNix.Operation;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace JalneNix.Entities
{
    public class AmorphousMuSoul : MonoBehaviour, ISoul, IInitializable
    {
        [SerializeField] private bool initializeOnStart;
        [SerializeField] private AmorphousMu defaultBody;

        private GameObject targetPlayer;
        public SoulType SoulType => SoulType.Enemy;
        public IPossessable CurrentBody { get; private set; }

        private OperationInput Operation { get; } = new OperationInput();

        private PlayerSystem playerSystem;

        /// <summary>
        /// Fetched from SubsystemManager on first use, and fetched again on later reads while still
        /// null.
        /// </summary>
        protected PlayerSystem PlayerSystem
        {
            get
            {
                if (playerSystem == null)
                {
                    playerSystem = SubsystemManager.GetSystem<PlayerSystem>();
                }

                return playerSystem;
            }
        }

        public void OnAuthorityAcquired(IPossessable target)
        {
        }

        public void OnAuthorityLost(IPossessable target)
        {
        }

        public void OnPossessed(IPossessable target)
        {
        }

        public void OnKicked(IPossessable target)
        {
        }

        private void Update()
        {
            if (!IsInitialized)
            {
                return;
            }

            if (CurrentBody == null)
            {
                return;
            }

            // Unity's null test also treats a destroyed GameObject as missing, which triggers a
            // fresh lookup.
            if (!targetPlayer)
            {
                targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
            }

            if (targetPlayer)
            {
                Vector2 direction = (Vector2)targetPlayer.transform.position - CurrentBody.Position;
                // Normalized, so AmorphousMu sees inputLength 1 and turns at its full rate. If the
                // body sits exactly on the player, the vector is zero and the turn step is 0.
                direction.Normalize();

                Operation.UpdateInput(false, false, false, false, direction.x, direction.y);
                // Called only while a target exists. Otherwise the body keeps its last target
                // angle and keeps thrusting.
                CurrentBody.OperatePossessable(this, Operation);
            }
        }

        bool IsInitialized { get; set; }

        public UniTask Initialize()
        {
            if (IsInitialized)
            {
                return UniTask.CompletedTask;
            }

            IsInitialized = true;
            targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
            // If Possess fails, CurrentBody stays null and Update returns early.
            if (defaultBody.Possess(this))
            {
                CurrentBody = defaultBody;
            }

            return UniTask.CompletedTask;
        }

        private void Start()
        {
            if (initializeOnStart)
            {
                Initialize().Forget();
            }
        }
    }
}
