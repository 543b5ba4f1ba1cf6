/*
 * Runs a scripted, looping AI for an AmorphousThetaDash body while this soul holds authority over
 * it. Initialize possesses the default body and caches the player object. After that, Update
 * forwards the shared selfInput to the current body every frame, so the async routines steer
 * movement only by writing into that input object. OnPossessed and OnKicked flip hasAuthority, and
 * ApplyOperation starts or cancels the loop from that flag and the enabled state. Cancelling the
 * loop attacks every spawned falling enemy and restores the body's gravity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.Interaction;
using JalneNix.Operation;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace JalneNix.Entities
{
    public class AmorphousThetaDashSoul : MonoBehaviour, ISoul, IInitializable
    {
        [SerializeField] private AmorphousThetaDash defaultBody;
        /// <summary>
        /// Width of the arena, centred on defaultPositionX. It sets where press sweeps turn around
        /// and the x range for falling enemies.
        /// </summary>
        [SerializeField] private float stageWidth = 27f;
        [SerializeField] private GameObject[] fallEnemies;
        [SerializeField] private float fallPositionY;
        /// <summary>
        /// Upper bound on live spawned enemies, checked against spawnedEnemiesCount before each
        /// spawn.
        /// </summary>
        [SerializeField] private int maxEnemyCount = 6;
        
        private IPossessable currentBody;
        private GameObject targetPlayer;
        private UniTask aiLogicTask;
        private CancellationTokenSource cancelAiLogic;
        /// <summary>
        /// The AI routines write into this object and Update reads it each frame, so it is the only
        /// channel from the AI to the body.
        /// </summary>
        private OperationInput selfInput = new();
        /// <summary>
        /// Captured once in Start, so every relative position is measured from where the body
        /// began.
        /// </summary>
        private float defaultPositionX;
        private int spawnedEnemiesCount;
        private PlayerSystem playerSystem;
        private bool hasAuthority;
        private bool isInitialized;

        private readonly List<GameObject> spawnedEnemies = new();
        public SoulType SoulType => SoulType.Enemy;

        public IPossessable CurrentBody => currentBody;
        /// <summary>
        /// For example, with a start x of 10 and a current x of 22, this gives 12 (right of the
        /// start).
        /// </summary>
        private float HorizontalRelativePosition => transform.position.x - defaultPositionX;
        
        /// <summary>
        /// Truncates HP and clamps it to 0..3, then inverts it. HP 3 or more gives 0, HP 2.5 gives
        /// 2 and so 1, and HP 0 or less gives 3.
        /// </summary>
        private int Level => 3 - Mathf.Clamp((int)defaultBody.HP, 0, 3);

        /// <summary>
        /// Looked up lazily and retried on each access while the lookup still returns null.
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

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, which fills the
        /// body reference from the same GameObject.
        /// </summary>
        private void Reset()
        {
            defaultBody = GetComponent<AmorphousThetaDash>();
        }
        
        private void Start()
        {
            defaultPositionX = transform.position.x;
        }

        private void OnDestroy()
        {
            cancelAiLogic?.Cancel();
        }

        private void StartLogic()
        {
            // The previous token is cancelled before a new one is made, so two AI loops never run
            // against the same selfInput.
            cancelAiLogic?.Cancel();
            cancelAiLogic = new CancellationTokenSource();
            aiLogicTask = AiLogicAsync(cancelAiLogic.Token);
        }
        
        private void StopLogic()
        {
            cancelAiLogic?.Cancel();
        }
        
        private void OnEnable()
        {
            ApplyOperation();
        }
        
        private void OnDisable()
        {
            StopLogic();
        }
        
        private void ApplyOperation()
        {
            // The loop needs both authority and an active, enabled component. Losing either one
            // cancels it through StopLogic.
            if (hasAuthority && isActiveAndEnabled)
            {
                StartLogic();
            }
            else
            {
                StopLogic();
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
            hasAuthority = true;
            
            ApplyOperation();
        }

        public void OnKicked(IPossessable target)
        {
            hasAuthority = false;
            
            ApplyOperation();
        }
        private void Update()
        {
            // Nothing is forwarded until Initialize has run and attempted possession.
            if (!isInitialized) return;
            
            currentBody?.OperatePossessable(this, selfInput);
        }

        private async UniTask AiLogicAsync(CancellationToken ct)
        {
            try
            {

                // Each round does Level + 1 press sweeps, one ball throw, then one tracking press.
                // Level is re-read every round, so at full HP there is one sweep and at 0 HP there
                // are four.
                while (true)
                {
                    for (int i = 0; i < Level + 1; i++)
                    {
                        await AiLogicPressAsync(ct);
                    }

                    await AiLogicThrowBall(ct);

                    await AiLogicTrackPressAsync(ct);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is the normal way out of the endless loop. Cleanup here removes
                // spawned enemies and re-enables gravity, which may have been left off
                // mid-routine.
                Debug.LogWarning($"{nameof(AmorphousThetaDashSoul)} AiLogic has been canceled.");
                DestroyEnemies();
                defaultBody.EnableGravity();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Other failures are logged and then rethrown, so the task still faults.
                throw;
            }
        }

        private async UniTask AiLogicPressAsync(CancellationToken ct)
        {
            int maxCount = 10;
            // The pause between hops shrinks with Level: about 1s, 0.7s, 0.4s and 0.1s for Levels
            // 0 to 3.
            var delay = 1f - Level * 0.3f;
            
            // The body hops toward the side opposite its current one. With stageWidth 27, it stops
            // once it is more than 8.5 units past the start. Only rightward sweeps may spawn
            // enemies, each hop with a 50% chance.
            if (HorizontalRelativePosition < 0f)
            {
                for (int i = 0; i < maxCount; i++)
                {
                    await JumpAndPress(1f, ct);
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        SpawnEnemies(1);
                    }
                    await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: ct);
                    if (HorizontalRelativePosition > stageWidth * 0.5f - 5f)
                    {
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < maxCount; i++)
                {
                    await JumpAndPress(-1f, ct);
                    await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: ct);
                    if (HorizontalRelativePosition < -(stageWidth * 0.5f - 5f))
                    {    
                        break;
                    }
                }
            }
        }

        private async UniTask AiLogicTrackPressAsync(CancellationToken ct)
        {
            // TrackPlayer runs synchronously until its first Yield, so gravity is turned off right
            // after tracking starts and stays off for the whole chase.
            var track = TrackPlayer(5f, ct);
            
            defaultBody.DisableGravity();
            await track;
            defaultBody.EnableGravity();
            
            // Neither of these awaits receives ct, so a cancellation during them is seen only at
            // the delay after them.
            await defaultBody.PressAsync(1f, 2f);
            await defaultBody.ShutdownAsync();
            
            await UniTask.Delay(TimeSpan.FromSeconds(1d), cancellationToken: ct);
        }

        /// <summary>
        /// Yields before each check, so input changes start on the next frame. It ends once
        /// duration seconds of Time.time have passed, or throws when ct is cancelled.
        /// </summary>
        private async UniTask TrackPlayer(float duration, CancellationToken ct)
        {
            var entryTime = Time.time;
            while (true)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                
                if (Time.time - entryTime >= duration)
                {
                    break;
                }
                
                // If no player can be found, the loop keeps waiting and leaves the input unchanged
                // until the time runs out.
                if (targetPlayer == null)
                {
                    targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
                }
                
                if (targetPlayer == null)
                {
                    continue;
                }

                var targetPos = targetPlayer.transform.position.x;
                var selfPos = transform.position.x;
                // Scaling by 5 makes the input saturate within 0.2 units of distance. For example,
                // the player 0.1 units to the right gives 0.5, and 1 unit gives a clamped 1.
                var diff = (targetPos - selfPos) * 5;
                
                selfInput.UpdateInput(false, false, false, false, Mathf.Clamp(diff, -1f, 1f), 0);
            }
            
            // Horizontal input is zeroed so the body stops drifting once tracking ends.
            selfInput.UpdateInput(false, false, false, false, 0, 0);
        }

        /// <summary>
        /// The jump and the press each start as a task. The horizontal input is reapplied every
        /// frame until each task leaves Pending, so the body keeps moving sideways through both
        /// phases.
        /// </summary>
        private async UniTask JumpAndPress(float horizontal, CancellationToken ct)
        {
            var jump = defaultBody.JumpAsync();
            
            while (true)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                selfInput.UpdateInput(false, false, false, false, Mathf.Clamp(horizontal, -1f, 1f), 0);
                
                if (jump.Status != UniTaskStatus.Pending)
                {
                    break;
                }
            }
            
            var press = defaultBody.PressAsync(0f, 1f);
            
            while (true)
            {
                await UniTask.Yield(PlayerLoopTiming.Update, ct);
                selfInput.UpdateInput(false, false, false, false, Mathf.Clamp(horizontal, -1f, 1f), 0);
                if (press.Status != UniTaskStatus.Pending) break;
            }
            
            // Horizontal input is reset to 0 so the next hop or routine starts from rest.
            selfInput.UpdateInput(false, false, false, false, Mathf.Clamp(0f, -1f, 1f), 0);
        }
        
        private void SpawnEnemies(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // The cap is checked per enemy, so a request larger than the remaining room spawns
                // only up to maxEnemyCount.
                if (spawnedEnemiesCount >= maxEnemyCount) break;
                var enemyIndex = UnityEngine.Random.Range(0, fallEnemies.Length);
                // Spawn x stays 1 unit inside each edge. With stageWidth 27, the offset ranges
                // from -12.5 to 12.5 around the start position.
                var xPos = UnityEngine.Random.Range(-stageWidth * 0.5f + 1f, stageWidth * 0.5f - 1f);
                var go = Instantiate(fallEnemies[enemyIndex], new Vector2(defaultPositionX + xPos, fallPositionY), Quaternion.identity);

                // The count and list are updated whenever the enemy is destroyed, by any cause.
                // AddTo ties the subscription to this component's lifetime.
                go.OnDestroyAsObservable().Subscribe(_ =>
                {
                    spawnedEnemiesCount--;
                    spawnedEnemies.Remove(go);
                }).AddTo(this);
                
                spawnedEnemies.Add(go);
                spawnedEnemiesCount++;
            }
        }

        private void DestroyEnemies()
        {
            // Enemies are damaged through IDamageable with power 999 rather than destroyed
            // directly. Any enemy without that component is only dropped from the list.
            foreach (var enemy in spawnedEnemies)
            {
                var iDamageable = enemy.GetComponent<IDamageable>();
                
                iDamageable?.Attack(new Attack()
                {
                    Owner = gameObject,
                    Power = 999,
                    OwnerEntityType = EntityType.Neutral,
                });
            }
            
            spawnedEnemies.Clear();
        }

        /// <summary>
        /// Jumps, then fires a laser at the player with gravity off if a player is found. Gravity
        /// is re-enabled either way.
        /// </summary>
        private async UniTask AiLogicLaserAsync(CancellationToken ct)
        {
            await defaultBody.JumpAsync();
            defaultBody.DisableGravity();
            if (targetPlayer == null)
            {
                targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
            }
            
            if (targetPlayer != null)
            {
                await defaultBody.LaserAsync(targetPlayer.transform);
            }
            
            defaultBody.EnableGravity();
        }

        private async UniTask AiLogicThrowBall(CancellationToken ct)
        {
            await defaultBody.JumpAsync();
            
            defaultBody.DisableGravity();
            if (targetPlayer == null)
            {
                targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
            }
            
            if (targetPlayer != null)
            {
                // Throws three times, with 2 seconds between throws. The right hand is used when
                // left of the start and the left hand otherwise, and gravity stays off throughout.
                for (int i = 0; i < 3; i++)
                {
                    if (HorizontalRelativePosition < 0f)
                    {
                        await defaultBody.ThrowAsync(AmorphousThetaDashHand.AmorphousThetaDashHandType.Right, targetPlayer.transform);
                    }
                    else
                    {
                        await defaultBody.ThrowAsync(AmorphousThetaDashHand.AmorphousThetaDashHandType.Left, targetPlayer.transform);
                    }
                    
                    await UniTask.Delay(TimeSpan.FromSeconds(2d), cancellationToken: ct);
                   
                }
            }
            
            defaultBody.EnableGravity();
        }
        
        public UniTask Initialize()
        {
            // Later calls return at once, so possession and the player lookup happen only once.
            if (isInitialized) return UniTask.CompletedTask;
            isInitialized = true;
            
            targetPlayer = PlayerSystem?.CurrentPlayerSubject?.DefaultBody?.GetGameObject();
            
            // If possession fails, currentBody stays null and Update forwards nothing, even though
            // the AI loop may still write input.
            if (defaultBody.Possess(this))
            {
                currentBody = defaultBody;
            }
            
            return UniTask.CompletedTask;
        }
     }
}
