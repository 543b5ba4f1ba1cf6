/*
 * An AI soul that possesses its default body on Initialize and turns the first tagged player found
 * within 20 units into input each frame. It always steers horizontally toward the player. Between
 * 2 and 4 units it sets the jump flag on alternate frames. Under 2 units, or once maxLifeTime has
 * passed since Initialize, it sets the kill flag. Input goes to the body through
 * OperatePossessable only while CurrentBody is set. With no player found, it sends neutral input.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using JalneNix.Operation;

namespace JalneNix.Entities
{
    public class AmorphousEpsilonSoul : MonoBehaviour, ISoul, IInitializable
    {
        [SerializeField] private bool initializeOnStart;
        [SerializeField] private MonoBehaviour defaultBody;
        [SerializeField] private LayerMask playerLayer;
        [SerializeField] private string playerTag = "Player";
        [SerializeField] private float maxLifeTime = 5f;
        private float startTime;
        
        
        /// <summary>
        /// The as-cast gives null if the assigned component does not implement IPossessable.
        /// </summary>
        public IPossessable DefaultBody => defaultBody as IPossessable;
        public SoulType SoulType => SoulType.Enemy;
        public IPossessable CurrentBody { get; private set; }
        private OperationInput Operation { get; } = new OperationInput();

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

        /// <summary>
        /// Hit buffer for FindPlayer; only the first 20 colliders on playerLayer are checked.
        /// </summary>
        private Collider2D[] findPlayerCols = new Collider2D[20];
        /// <summary>
        /// Flipped on each frame the player is 2 to 4 units away, so jump is true on every other
        /// such frame.
        /// </summary>
        private bool tempJump;

        private void Update()
        {
            if (CurrentBody != null)
            {
                var player = FindPlayer();
                if (player)
                {
                    bool jump = false;
                    bool kill = false;

                    // Measured from the player's transform to the body's Position, not to this
                    // soul's transform.
                    float distance = Vector2.Distance(player.transform.position, CurrentBody.Position);
                    if (distance < 2)
                    {
                        kill = true;
                    }
                    else if (distance < 4)
                    {
                        jump = !tempJump;
                        tempJump = !tempJump;
                    }

                    // The lifetime check runs only inside the player-found branch, so with no
                    // player in range the timeout never sets kill.
                    if (Time.time - startTime > maxLifeTime)
                    {
                        kill = true;
                    }

                    // Always ±1. When both x values are equal it gives -1.
                    float direction = (player.transform.position.x > CurrentBody.Position.x) ? 1f : -1f;
                    Operation.UpdateInput(jump, kill, false, false, direction, 0f);
                }
                else
                {
                    Operation.UpdateInput(false, false, false, false, 0f, 0f);
                }

                CurrentBody.OperatePossessable(this, Operation);
            }
        }

        private GameObject FindPlayer()
        {
            // Centred on this soul's transform with a fixed radius of 20.
            int playerFound = Physics2D.OverlapCircleNonAlloc(transform.position, 20f, findPlayerCols, playerLayer);
            for (int i = 0; i < playerFound; i++)
            {
                // Returns the first tagged collider in the buffer, not the nearest one.
                if (findPlayerCols[i].CompareTag(playerTag))
                {
                    return findPlayerCols[i].gameObject;
                }
            }

            return null;
        }

        protected bool IsInitialized { get; set; }

        public virtual UniTask Initialize()
        {
            if (IsInitialized)
            {
                return UniTask.CompletedTask;
            }

            IsInitialized = true;
            // The lifetime in Update is measured from here.
            startTime = Time.time;
            // If Possess fails, CurrentBody stays null and Update never sends input.
            if (DefaultBody.Possess(this))
            {
                CurrentBody = DefaultBody;
            }
            else
            {
                Debug.LogWarning("Failed to possess default body");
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
