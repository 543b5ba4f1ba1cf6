/*
 * Drives an enemy body as an AI soul. On initialization it possesses its configured default body
 * and measures the body's colliders; then it builds an OperationInput each frame and sends it to
 * the body. Movement patrols left and right and turns at ledges and walls found by linecasts on
 * the ground layer. With DropAttack on, it scans now and then for a nearby player, jumps, steers
 * toward where the player stood, and presses the configured act button once it is high enough
 * above the player. Initialization runs from OnEnable or from Initialize, depending on
 * InitializeOnEnable, and no input is sent before it.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace JalneNix.Operation
{
    public class StandardEnemySoul : MonoBehaviour, ISoul, IInitializable
    {
        [SerializeField] private bool InitializeOnEnable;

        /// <summary>
        /// Must implement IPossessable, because initialization casts it and calls Possess on the
        /// result.
        /// </summary>
        [SerializeField] private MonoBehaviour _DefaultBody;

        [SerializeField] private LayerMask GroundLayerMask;
        [SerializeField] private float SpeedMultiplier;
        [SerializeField] private Vector2 WallCheckOffset;

        [SerializeField] private bool DropAttack;
        [SerializeField] private float DropAttackPlayerCheckInterval = 5.0f;
        [SerializeField] private LayerMask DropAttackLayer;
        [SerializeField] private int DropAttackButton;

        public SoulType SoulType => SoulType.Enemy;
        
        private OperationInput inputPool = new OperationInput();

        private bool isInitialized;
        public IPossessable CurrentBody { get; private set; }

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

        private MonoBehaviour CurrentBodyMonoBehaviour => CurrentBody as MonoBehaviour;
        
        private bool IsPossessing => CurrentBody != null;

        /// <summary>
        /// Largest horizontal extent of the body from its pivot, and the drop from its pivot to its
        /// lowest collider point. Both are set by InternalInitialize and used by the ledge and wall
        /// probes.
        /// </summary>
        private float BoundWidth;
        private float BoundFoot;
        private bool IsDirectionLeft;

        // 下方向に降ってくる敵
        private float DropAttackTimer = 0;
        /// <summary>
        /// Holds ten results, so at most the first ten overlaps are examined.
        /// </summary>
        private Collider2D[] DropAttackPlayerCheckCols = new Collider2D[10];
        private bool DropAttackOngoing;
        private Vector2 DropAttackTargetPosition;
        private Transform DropAttackTarget;
        private string PlayerTag = "Player";

        private int Direction => IsDirectionLeft ? -1 : 1;

        private void Start()
        {
            
        }

        private void Update()
        {
            if (!isInitialized) return;
            
            if (IsPossessing)
            {
                bool jump = false;
                bool act = false;
                // 落下攻撃
                if (DropAttack)
                {
                    if (!DropAttackOngoing)
                    {
                        // The player scan runs once every DropAttackPlayerCheckInterval seconds,
                        // not every frame.
                        DropAttackTimer += Time.deltaTime;
                        if (DropAttackTimer >= DropAttackPlayerCheckInterval)
                        {
                            DropAttackTimer = 0.0f;
                            
                            // Searches radius 2 around this object on DropAttackLayer. The first
                            // collider tagged Player whose y is below this object's y + 3 becomes
                            // the target; its position at that moment is stored for steering, and
                            // the enemy jumps this frame.
                            int numPlayer = Physics2D.OverlapCircleNonAlloc(transform.position, 2.0f, DropAttackPlayerCheckCols, DropAttackLayer);
                            for (int i = 0; i < numPlayer; ++i)
                            {
                                if (DropAttackPlayerCheckCols[i].tag == PlayerTag && DropAttackPlayerCheckCols[i].transform.position.y < transform.position.y + 3.0f)
                                {
                                    DropAttackTarget = DropAttackPlayerCheckCols[i].transform;
                                    DropAttackTargetPosition = DropAttackTarget.position;
                                    DropAttackOngoing = true;
                                    jump = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The attack is abandoned after 3 seconds or when the target is destroyed,
                        // and the reset timer makes the next scan wait a full interval.
                        DropAttackTimer += Time.deltaTime;
                        if (DropAttackTimer > 3.0f || !DropAttackTarget)
                        {
                            DropAttackTimer = 0.0f;
                            DropAttackOngoing = false;
                        }
                        
                        // Uses the target's current position: an enemy at (5, 8) and a player at
                        // (5.5, 4) gives 0.5 < 1 and 4 + 3 < 8, so the act button is pressed.
                        if (DropAttackTarget
                            && Mathf.Abs(DropAttackTarget.position.x - transform.position.x) < 1.0f
                            && DropAttackTarget.position.y + 3.0f < transform.position.y)
                        {
                            act = true;
                            DropAttackTimer = 0.0f;
                            DropAttackOngoing = false;
                        }
                    }
                }

                var horizontal = HorizontalMovement();
                
                // Jump is true only on the frame it is decided, giving one ButtonDown edge. The
                // chosen act button is updated a second time below, so its final state this frame
                // is act rather than false.
                inputPool.UpdateInput(jump, false, false, false, horizontal, 0);
                // With DropAttack on, DropAttackButton must be 1 to 3, otherwise GetActButton throws.
                if (DropAttack) inputPool.GetActButton(DropAttackButton).UpdateButton(act);
                
                // For a DefaultPossessable body, the input is ignored unless this soul is its
                // current soul.
                CurrentBody.OperatePossessable(this, inputPool);
            }
        }

        private float HorizontalMovement()
        {
            // 落下中のみ移動
            if (DropAttackOngoing)
            {
                // Steers toward the stored target x at full speed, never stopping; at an equal x
                // it moves right.
                if (DropAttackTargetPosition.x < transform.position.x) return -1 * SpeedMultiplier;
                else return 1 * SpeedMultiplier;
            }
            
            // 基本左右往復移動
                    
            // 境界判定
            // 足元に床が無いか判定
            bool groundNotFound = !Physics2D.Linecast(
                CurrentBodyMonoBehaviour.transform.position + new Vector3(Direction * BoundWidth, 0, 0),
                CurrentBodyMonoBehaviour.transform.position + new Vector3(Direction * BoundWidth, -BoundFoot - 0.5f, 0),
                GroundLayerMask);
            // The ledge probe runs straight down from the leading edge, BoundFoot + 0.5 deep: with
            // BoundWidth 0.5 and BoundFoot 1 facing right, it tests from x + 0.5 at pivot height
            // down to y - 1.5.
            if (!groundNotFound)
            {
                // 進行方向に壁が存在するか判定
                var walls = Physics2D.LinecastAll(
                    WallCheckOffset+(Vector2)CurrentBodyMonoBehaviour.transform.position,
                    WallCheckOffset + (Vector2)CurrentBodyMonoBehaviour.transform.position + new Vector2(Direction * (BoundWidth+0.2f),0),
                    GroundLayerMask);
                // Any ground-layer hit on the forward probe that does not belong to this object
                // counts as a wall. The probe starts at WallCheckOffset and reaches 0.2 past the
                // leading edge, and a hit reuses the ledge flag to turn around.
                foreach (var wall in walls)
                {
                    if (wall.collider.gameObject == gameObject) continue; // 自身のCollider除外
                    if (wall.collider.attachedRigidbody && 
                        wall.collider.attachedRigidbody.gameObject == gameObject) continue; // 自身のCollider除外
                    
                    groundNotFound = true;
                    break;
                }
            }

            // The flip happens before the return, so the returned speed already points the new
            // way.
            if (groundNotFound) IsDirectionLeft = !IsDirectionLeft;
            
            return Direction * SpeedMultiplier;
        }
        
        private void OnEnable()
        {
            if (InitializeOnEnable) InternalInitialize();
        }

        private void InternalInitialize()
        {
            // Possession is attempted once. On failure CurrentBody stays null and Update sends
            // nothing, yet isInitialized is still set, so Initialize does not try again.
            if ((_DefaultBody as IPossessable).Possess(this))
            {
                CurrentBody = _DefaultBody as IPossessable;
                
                var cols = _DefaultBody.GetComponents<Collider2D>();

                // Bodyの横半分と足から足首に当たる程度の高さ(つま先まで)を計算
                BoundWidth = 0;
                // Takes the union of all collider bounds. BoundWidth takes the larger side from
                // the pivot, so a body at x 0 with bounds -0.3 to 0.5 gets 0.5.
                float left = float.MaxValue, right = float.MinValue;
                float bottom = float.MaxValue;
                foreach (var col in cols)
                {
                    right = Mathf.Max(right, col.bounds.max.x);
                    left = Mathf.Min(left, col.bounds.min.x);
                    bottom = Mathf.Min(bottom, col.bounds.min.y);
                }

                // With no colliders the span is negative, so both bounds stay 0 and the probes
                // start at the pivot.
                if (right - left > 0)
                {
                    float distanceRight = right - _DefaultBody.transform.position.x;
                    float distanceLeft = _DefaultBody.transform.position.x - left;
                    BoundWidth = Mathf.Max(distanceRight, distanceLeft);
                    BoundFoot = _DefaultBody.transform.position.y - bottom;
                }
            }
            else
            {
                Debug.LogWarning("Failed to possess default body");
            }

            isInitialized = true;
        }
        
        public UniTask Initialize()
        {
            // With InitializeOnEnable set, OnEnable owns initialization and this call does
            // nothing; otherwise it initializes at most once.
            if (!InitializeOnEnable)
            {
                if (!isInitialized)
                {
                    InternalInitialize();
                }
            }
            
            return UniTask.CompletedTask;
        }

        private void OnDrawGizmos()
        {
            // Draws the two probe lines HorizontalMovement casts, for the current facing.
            if (CurrentBodyMonoBehaviour)
            {
                Gizmos.DrawLine(
                    CurrentBodyMonoBehaviour.transform.position + new Vector3(Direction * BoundWidth, 0, 0),
                    CurrentBodyMonoBehaviour.transform.position + new Vector3(Direction * BoundWidth, -BoundFoot - 0.5f, 0)
                );
                Gizmos.DrawLine(
                    WallCheckOffset + (Vector2) CurrentBodyMonoBehaviour.transform.position,
                    WallCheckOffset + (Vector2) CurrentBodyMonoBehaviour.transform.position +
                    new Vector2(Direction * (BoundWidth + 0.2f), 0)
                );
            }
        }
    }
}
