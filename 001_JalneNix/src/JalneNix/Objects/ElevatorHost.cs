/*
 * Registers elevator stops per shaft name in static tables and lets the player call the shared cab
 * or ride it to the neighboring index. The first enabled host of a shaft spawns the cab and keeps
 * it across scene loads, and the last host disabled destroys it. Act opens an event script that
 * receives Call, Up and Down as actions. Up and Down disable every platform and close the cab
 * doors for the ride. With autoCall on, Update summons the cab as soon as a Player-tagged collider
 * comes within range.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Ixrolor;
using JalneNix.Ixrolor;
using JalneNix.Operation;
using UnityEngine;
using UnityEngine.Events;

namespace JalneNix.Objects
{
    public class ElevatorHost : MonoBehaviour, IActable
    {
        [SerializeField] private string shaftName;
        [SerializeField] private int index;
        [SerializeField] private GameObject elevatorPrefab;
        [SerializeField] private Collider2D[] platformColliders;
        [SerializeField] private ActionInfo actionInfo;
        [SerializeField] private EventScriptAsset callEventScript;
        [SerializeField] private EventScriptAsset moveEventScript;
        [SerializeField] private bool autoCall = true;
        [SerializeField] private LayerMask playerDetectionLayer;
        [SerializeField] private float playerDetectionRadius = 8f;
        [SerializeField] private UnityEvent onArrived;
        [SerializeField] private UnityEvent onDeparted;
        /// <summary>
        /// Result buffer for the overlap query; colliders beyond the first 10 are dropped.
        /// </summary>
        private Collider2D[] tempPlayerDetection = new Collider2D[10];

        /// <summary>
        /// Static tables keyed by shaft name, shared by all hosts and kept across scene loads.
        /// </summary>
        private static Dictionary<string, Elevator> elevatorEntries = new();
        private static Dictionary<string, Dictionary<int, ElevatorHost>> hostEntries = new();

        public static void RegisterHost(ElevatorHost host)
        {
            if (!hostEntries.ContainsKey(host.shaftName))
                hostEntries.Add(host.shaftName, new Dictionary<int, ElevatorHost>());
            // A second host with the same shaft and index replaces the first one in the table.
            hostEntries[host.shaftName][host.index] = host;


            if (!elevatorEntries.ContainsKey(host.shaftName))
            {
                // The cab is spawned at the first host's position and set up with that host as
                // both its current host and its target; a prefab without an Elevator component
                // throws.
                var elevatorObject = host.CreateElevator();
                var elevator = elevatorObject.GetComponent<Elevator>();
                if (elevator != null)
                {
                    DontDestroyOnLoad(elevatorObject);
                    elevatorEntries.Add(host.shaftName, elevator);
                    elevator.Setup(host.shaftName, host);
                }
                else throw new NullReferenceException();
            }
        }

        public static void UnregisterHost(ElevatorHost host)
        {
            if (!hostEntries.ContainsKey(host.shaftName))
                return;

            var shaft = hostEntries[host.shaftName];
            if (!shaft.ContainsKey(host.index))
                return;

            // Only the host that holds the slot can clear it, so disabling a replaced duplicate
            // leaves the newer entry untouched.
            if (shaft[host.index] == host)
            {
                shaft.Remove(host.index);
                if (shaft.Count == 0 && elevatorEntries.ContainsKey(host.shaftName))
                {
                    try
                    {
                        // The cab may already be gone; the Unity null check and the caught
                        // MissingReferenceException skip destruction, and the entry is removed
                        // either way.
                        var o = elevatorEntries[host.shaftName].gameObject;
                        if(o)
                            Destroy(o);
                    }
                    catch (MissingReferenceException)
                    { }
                   
                    elevatorEntries.Remove(host.shaftName);
                }
            }
        }

        public static Elevator GetElevator(string shaftName)
        {
            if (elevatorEntries.ContainsKey(shaftName))
                return elevatorEntries[shaftName];
            return null;
        }

        public static ElevatorHost GetHost(string shaftName, int index)
        {
            if (!hostEntries.ContainsKey(shaftName))
                return null;
            var shaft = hostEntries[shaftName];

            if (!shaft.ContainsKey(index))
                return null;
            return shaft[index];
        }

        public static void LockShaft(string shaftName)
        {
            // Throws if the shaft name has no registered hosts.
            var shaft = hostEntries[shaftName];
            foreach (var host in shaft)
            {
                host.Value.DisablePlatform();
            }

            GetElevator(shaftName).Lock();
        }

        public static void UnlockShaft(string shaftName)
        {
            var shaft = hostEntries[shaftName];
            foreach (var host in shaft)
            {
                host.Value.EnablePlatform();
            }

            GetElevator(shaftName).Unlock();
        }

        public string ShaftName => shaftName;
        public int Index => index;

        public ActionInfo ActionInfo
        {
            get
            {
                var elevator = GetElevator(shaftName);
                // 移動中、到着ホストが自身で無い場合はサインを出さない（連打防止）
                if (elevator.IsMoving || elevator.CurrentHost != this)
                    return null;
                return actionInfo;
            }
        }

        public GameObject CreateElevator()
        {
            return Instantiate(elevatorPrefab, transform.position, Quaternion.identity);
        }

        private void Reset()
        {
            playerDetectionLayer = LayerMask.GetMask("Physical");
        }

        void OnEnable()
        {
            RegisterHost(this);
        }

        void OnDisable()
        {
            UnregisterHost(this);
        }

        void Update()
        {
            if (autoCall)
            {
                var elevator = GetElevator(shaftName);
                // Once the call below makes this host the target, later frames skip the scan. A
                // second Player hit in the same frame joins the move that has already started.
                if (!elevator.IsLocked && elevator.CurrentTarget != this)
                {
                    var hits = Physics2D.OverlapCircleNonAlloc(transform.position, playerDetectionRadius, tempPlayerDetection, playerDetectionLayer);
                    for (var i = 0; i < hits; i++)
                    {
                        if (tempPlayerDetection[i].CompareTag("Player"))
                        {
                            // omitProcess lets a distant cab jump near this host instead of
                            // travelling the whole shaft.
                            elevator.MoveToHostAsync(this, true).Forget();
                        }
                    }
                }
            }
        }

        private void EnablePlatform()
        {
            foreach (var collider in platformColliders)
            {
                collider.enabled = true;
            }
        }

        private void DisablePlatform()
        {
            foreach (var collider in platformColliders)
            {
                collider.enabled = false;
            }
        }

        /// <summary>
        /// Call does not lock the shaft, so the floor collider stays off during this move.
        /// </summary>
        public virtual void Call()
        {
            GetElevator(shaftName).MoveToHostAsync(this, omitProcess: true).Forget();
        }

        public virtual async UniTask Up(bool withPlayerLock = false)
        {
            // Only the next index up is used; a gap in the numbering leaves Up doing nothing.
            var target = GetHost(shaftName, index + 1);
            if (target != null)
            {
                // The player lock is keyed on this host and is released only after the ride ends
                // and the shaft is unlocked.
                if (withPlayerLock)
                    SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.IsLiberationLocked.Lock(this);
                LockShaft(shaftName);
                onDeparted?.Invoke();
                await GetElevator(shaftName).MoveToHostAsync(target);
                UnlockShaft(shaftName);
                if (withPlayerLock)
                    SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.IsLiberationLocked.Unlock(this);
            }
        }

        public virtual async UniTask Down(bool withPlayerLock = false)
        {
            // Mirrors Up, using index minus one.
            var target = GetHost(shaftName, index - 1);
            if (target != null)
            {
                if (withPlayerLock)
                    SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.IsLiberationLocked.Lock(this);
                LockShaft(shaftName);
                onDeparted?.Invoke();
                await GetElevator(shaftName).MoveToHostAsync(target);
                UnlockShaft(shaftName);
                if (withPlayerLock)
                    SubsystemManager.GetSystem<PlayerSystem>().CurrentPlayerSubject.IsLiberationLocked.Unlock(this);
            }
        }

        public void Act()
        {
            var elevator = GetElevator(shaftName);
            // The warning is only logged, and the script still opens.
            if (elevator.IsMoving)
            {
                Debug.LogWarning("エレベーターはすでに動いています。");
            }

            var scriptPlayer = JalneNixEventScriptPlayer.Instance;

            var variables = new RegularVariableStore();
            variables.SetValue("action_Call", new Action(Call));
            // Up and Down run with the player lock and are started without being awaited.
            variables.SetValue("action_Up", new Action(() => Up(true).Forget()));
            variables.SetValue("action_Down", new Action(() => Down(true).Forget()));

            // At this stop, the move script gets showUp and showDown flags that say whether
            // neighboring hosts exist; at any other stop, the call script is played with the same
            // actions.
            if (elevator.CurrentHost == this)
            {
                var up = GetHost(shaftName, index + 1);
                var down = GetHost(shaftName, index - 1);

                variables.SetValue("showUp", up != null);
                variables.SetValue("showDown", down != null);

                scriptPlayer.Play(new JalneNixEventPlayingOption(moveEventScript)
                {
                    SceneForRuntimeReference = gameObject.scene,
                    TemporaryVariables = variables
                });
            }
            else
            {
                scriptPlayer.Play(new JalneNixEventPlayingOption(callEventScript)
                {
                    SceneForRuntimeReference = gameObject.scene,
                    TemporaryVariables = variables
                });
            }
        }

        /// <summary>
        /// Invoked by Elevator.MoveToHostAsync once the cab has reached this host.
        /// </summary>
        public void OnArrived()
        {
            onArrived?.Invoke();
        }
    }
}
