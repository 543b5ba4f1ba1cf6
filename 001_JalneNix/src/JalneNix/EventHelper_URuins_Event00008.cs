/*
 * Drives one scripted scene that involves an elevator, a ThetaDash entity and a PlayableDirector.
 * Its public void methods move ThetaDash between two anchor points, start ThetaDash, enable its
 * soul, and start async sequences without awaiting them. In those sequences ThetaDash presses and
 * the elevator then drops. BindElevator and StopBGM tie in the director and the background music.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Objects;
using JalneNix.Entities;
using UnityEngine;
using UnityEngine.Playables;
using System.Linq;
using System;

namespace JalneNix
{
    public class EventHelper_URuins_Event00008 : MonoBehaviour
    {
        [SerializeField] private ElevatorHost elevatorHost = default;
        [SerializeField] private AmorphousThetaDash thetaDash = default;
        [SerializeField] private AmorphousThetaDashSoul thetaDashSoul = default;
        [SerializeField] private Transform thetaDashFallAnchor = default;
        [SerializeField] private Transform thetaDashBattleAnchor = default;
        [SerializeField] private PlayableDirector director = default;

        public void SetThetaDashFallPosition()
        {
            thetaDash.transform.position = thetaDashFallAnchor.position;
        }

        /// <summary>
        /// Runs the press sequence without waiting for it; the elevator only starts falling after
        /// ThetaDash's press finishes.
        /// </summary>
        public void Press(float speed, float length)
        {
            PressAsync(speed, length).Forget();
        }

        public void JumpAndPress(float speed, float length)
        {
            JumpAndPressAsync(speed, length).Forget();
        }

        public void StartUpThetaDash()
        {
            thetaDash.StartupAsync().Forget();
        }

        public void EnableSoul()
        {
            thetaDashSoul.enabled = true;
        }
        
        /// <summary>
        /// Jump, press and elevator fall run strictly in sequence; each step awaits the one before.
        /// </summary>
        async UniTaskVoid JumpAndPressAsync(float speed, float length)
        {
            await thetaDash.JumpAsync();
            await PressAsync(speed, length);
        }

        async UniTask PressAsync(float speed, float length)
        {
            await thetaDash.PressAsync(0, 1);
            await FallElevatorAsync(speed, length);
        }

        /// <summary>
        /// The elevator is looked up by the host's shaft name on every call rather than being held
        /// in a field.
        /// </summary>
        async UniTask FallElevatorAsync(float speed, float length)
        {
            var elevator = ElevatorHost.GetElevator(elevatorHost.ShaftName);
            await elevator.LinearMove(Vector2.down, speed, length);
        }

        public void MoveThetaDashToBattle()
        {
            thetaDash.transform.position = thetaDashBattleAnchor.position;
        }

        /// <summary>
        /// Binds the Animator of the shaft's elevator to the director output whose stream name is
        /// "Elevator", so the timeline drives the elevator that is in the scene.
        /// </summary>
        public void SetElevatorInstanceToDirector()
        {
            var binding = director.playableAsset.outputs.FirstOrDefault(o => o.streamName == "Elevator");
            director.SetGenericBinding(binding.sourceObject, ElevatorHost.GetElevator(elevatorHost.ShaftName).GetComponent<Animator>());
        }

        public void StopBGM()
        {
            StopBGMAsync().Forget();
        }

        /// <summary>
        /// Waits 1.5 seconds of scaled time and then clears the area BGM layer. If this object is
        /// destroyed during the wait, the token cancels and the BGM is left unchanged.
        /// </summary>
        async UniTaskVoid StopBGMAsync()
        {
            var token = this.GetCancellationTokenOnDestroy();
            await UniTask.Delay(TimeSpan.FromSeconds(1.5), cancellationToken: token);
            SubsystemManager.GetSystem<BGMSystem>().SetBGM<AreaBGMLayer>(null, BGMLayerPostBehavior.None);
        }
    }
}
