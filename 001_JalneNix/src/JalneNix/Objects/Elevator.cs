/*
 * Moves an elevator cab between host positions with a physics body, accelerating to a top speed
 * and braking to land on the target. MoveToHostAsync cancels any running move, starts MoveAsync,
 * and records the current target and host. MoveAsync drives the body on each fixed update and
 * publishes its x through UpdatePosition. Lock and Unlock toggle the door colliders and the
 * IsLocked flag, which MoveAsync reads to decide whether the floor collider is on. Setup must run
 * before any move so that CurrentHost and CurrentTarget are set.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using JalneNix.Wwise;
using UniRx;
using UnityEngine;

namespace JalneNix.Objects
{
    public class Elevator : MonoBehaviour, ILiftable
    {
        [SerializeField] private Rigidbody2D rigidbody2D;
        [SerializeField] private Collider2D[] doorColliders;
        [SerializeField] private Collider2D floorCollider;

        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioClip landingClip;
        [SerializeField] private AK.Wwise.Event evStart;
        [SerializeField] private AK.Wwise.Event evArrive;
        [SerializeField] private WwiseBGMSource moveSound;

        public string ShaftName { get; private set; }
        public ElevatorHost CurrentHost { get; private set; }
        public int CurrentIndex => CurrentHost.Index;
        public ElevatorHost CurrentTarget { get; private set; }
        public bool IsMoving { get; private set; } = false;
        public bool IsLocked { get; private set; } = false;

        /// <summary>
        /// Acceleration in units per second squared; with maxSpeed 8, the cab reaches full speed in
        /// 4 seconds, and braking from full speed needs 16 units.
        /// </summary>
        private float accel = 2f;
        private float maxSpeed = 8f;
        private float minSpeed = 0.25f;

        private Subject<Vector3> updatePosition =
            new(); // これ用意して置かないと、Elevator起動時にホストとエレベーター間でイベント関契約が締結されるまでにIObservableが出力されると、すでに実行中のエレベーターの座標が消し飛ぶ

        private CancellationTokenSource cancelMovement;
        private UniTask currentMovement;

        // Start is called before the first frame update
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        public void Setup(string shaftName, ElevatorHost host)
        {
            ShaftName = shaftName;
            CurrentHost = host;
            CurrentTarget = host;
        }

        public void Lock()
        {
            foreach (var doorCollider in doorColliders)
            {
                doorCollider.enabled = true;
            }

            IsLocked = true;
        }

        public void Unlock()
        {
            foreach (var doorCollider in doorColliders)
            {
                doorCollider.enabled = false;
            }

            IsLocked = false;
        }

        /// <summary>
        /// Progress is based on time: the position is start plus elapsed time times speed along the
        /// normalized direction, and once that reaches length the cab is snapped onto the exact
        /// target. It waits on frame yields rather than fixed updates, and it leaves IsMoving
        /// untouched.
        /// </summary>
        public async UniTask LinearMove(Vector2 direction, float speed, float length)
        {
            var start = (Vector2)transform.position;
            direction = direction.normalized;
            var target = start + direction.normalized * length;
            var startTime = Time.time;

            while (true)
            {
                await UniTask.Yield();
                var p = (Time.time - startTime) * speed;
                if (p >= length) break;
                var pos = start + p * direction;
                rigidbody2D.MovePosition(pos);
                updatePosition.OnNext(new Vector2(pos.x, transform.position.y));
            }

            transform.position = target;
        }

        public async UniTask MoveToHostAsync(ElevatorHost target, bool omitProcess = false)
        {
            // A request for the host already targeted joins the running move instead of restarting
            // it. currentMovement is preserved when it starts, so it can be awaited again.
            if (target == CurrentTarget)
            {
                await currentMovement;
                return;
            }

            var goal = (Vector2)target.transform.position;
            // Cancelling the earlier token makes that move's MoveAsync throw at its next wait. The
            // earlier MoveToHostAsync call therefore never reaches the lines that set CurrentHost
            // and fire OnArrived.
            cancelMovement?.Cancel();
            cancelMovement = new CancellationTokenSource();
            currentMovement = MoveAsync(goal, omitProcess, cancelMovement.Token).Preserve();
            // CurrentTarget is set before this method first yields, so a second request for the
            // same host in the same frame joins this movement instead of starting another.
            CurrentTarget = target;
            await currentMovement;
            CurrentHost = target;
            target.OnArrived();
        }

        private async UniTask MoveAsync(Vector2 targetPos, bool omitProcess, CancellationToken ct)
        {
            // Waits for an earlier locked move to end; that move's finally block clears IsMoving.
            if (IsMoving && IsLocked)
            {
                Debug.LogWarning("Elevator is already moving.");
                await UniTask.WaitWhile(() => IsMoving, cancellationToken: ct);
            }
            
            // The floor collider is on only while the shaft is locked, so unlocked moves run
            // without it.
            floorCollider.enabled = IsLocked;

            IsMoving = true;
            try
            {
                audioSource.PlayOneShot(landingClip);
                evStart.Post(gameObject);
                
                var speed = 0f;
                if (omitProcess)
                {
                    // With omitProcess, a distant cab is placed lim units from the target and
                    // starts at full speed. Example: tAcc = 8/2 = 4, lAcc = 8*4 - 0.5*16*2 = 16,
                    // and lim = max(20, 16) = 20, so a cab 50 units away is moved to 20 units out.
                    var delta = (Vector2)transform.position - targetPos;
                    var tAcc = maxSpeed / accel;
                    var lAcc = maxSpeed * tAcc - 0.5f * tAcc * tAcc * this.accel;
                    var lim = Mathf.Max(20f, lAcc);
                    if (delta.magnitude > lim)
                    {
                        transform.position = targetPos + delta.normalized * lim;
                        speed = maxSpeed;
                    }
                }


                await UniTask.WaitForFixedUpdate(ct);
                moveSound.Play();
                while (true)
                {
                    var delta = targetPos - (Vector2)transform.position;
                    var distance = delta.magnitude;

                    // targetL works out to the braking distance, speed squared over twice accel.
                    // At speed 8 it is 16, so braking begins once the remaining distance minus 0.2
                    // drops below 16.
                    var t = speed / accel;
                    var targetL = speed * t - 0.5f * t * t * accel;

                    if (distance - 0.2f < targetL)
                    {
                        speed -= accel * Time.fixedDeltaTime;
                        speed = Mathf.Max(minSpeed, speed);
                    }
                    else
                    {
                        if (speed < maxSpeed)
                            speed += accel * Time.fixedDeltaTime;

                        speed = Mathf.Min(speed, maxSpeed);
                    }

                    var frameMovement = speed * Time.fixedDeltaTime;
                    // The loop ends when one more step would overshoot, and the lines after it
                    // move the body exactly onto the target.
                    if (frameMovement > distance)
                        break;

                    var newPosition = transform.position + (Vector3)delta.normalized * frameMovement;
                    rigidbody2D.MovePosition((Vector2)newPosition);
                    updatePosition.OnNext(new Vector2(newPosition.x, transform.position.y));
                    await UniTask.WaitForFixedUpdate(ct);
                }
                moveSound.Stop();
                audioSource.PlayOneShot(landingClip);
                evArrive.Post(gameObject);
                rigidbody2D.MovePosition(targetPos);
                updatePosition.OnNext(new Vector2(targetPos.x, transform.position.y));
            }
            finally
            {
                IsMoving = false;
            }
        }

        public IObservable<Vector3> UpdatePosition => updatePosition;
    }
}
