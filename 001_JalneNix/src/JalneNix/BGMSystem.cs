/*
 * Plays background music through Wwise from per-layer requested states. SetBGM<T> stores a state
 * on the layer of type T, then UpdateState applies the state of the last layer in Layers that has
 * one, or stNone when none does. Update polls this GameObject's playing IDs and, when none remain
 * while a layer is active, runs that layer's post behavior. InitializeSystem posts the play event
 * and DisposeSystem the stop event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AK.Wwise;
using Seldemex.Utilities;
using UnityEngine;

namespace JalneNix
{
    /// <summary>
    /// Controls global BGM including Wwise Sound Engine.
    /// </summary>
    public class BGMSystem : MonoBehaviour, ISubsystem, ILoggerSubject
    {
        [SerializeField] private State evSuppressionEffectOn;
        [SerializeField] private State evSuppressionEffectOff;

        [SerializeField] private AK.Wwise.Event evPlayBgmMain;
        [SerializeField] private AK.Wwise.Event evStopBgmMain;

        [SerializeField] private State stNone;

        /// <summary>
        /// List order is priority: UpdateState scans from the end, so a state on EventBGMLayer
        /// overrides one on AreaBGMLayer.
        /// </summary>
        private List<BGMLayer> Layers { get; } = new List<BGMLayer>()
        {
            new AreaBGMLayer(),
            new EventBGMLayer(),
        };

        private BGMLayer activeLayer;

        private void Start()
        {
            SetupSuppressionEffect();
        }

        public void SetBGM<T>(State bgmState, BGMLayerPostBehavior postBehavior = BGMLayerPostBehavior.ClearOverrideAndUpdate) where T : BGMLayer
        {
            // OfType also matches subclasses of T and the first match wins; an unregistered type
            // logs an error and leaves every layer and the Wwise state unchanged.
            var layer = Layers.OfType<T>().FirstOrDefault();
            if (layer == null)
            {
                this.LogError($"Unregistered {nameof(BGMLayer)} \"{typeof(T).Name}\" was specified.");
                return;
            }

            layer.State.Set(bgmState, postBehavior);

            UpdateState();
        }

        private void UpdateState()
        {
            activeLayer = null;
            // Example: with states on both layers, index 1 (event) is found first and played; once
            // the event layer is cleared, the next pass finds index 0 (area) instead.
            for (int i = Layers.Count - 1; i >= 0; i--)
            {
                if (Layers[i].State.BgmState != null)
                {
                    activeLayer = Layers[i];
                    break;
                }
            }

            if (activeLayer != null)
            {
                this.Log($"PLAY {activeLayer.State.BgmState.Name}");
                activeLayer.State.BgmState.SetValue();
            }
            else
            {
                stNone.SetValue();
            }
        }

        uint[] tempPlayingIds = new uint[1];

        private void Update()
        {
            uint result = 0;
            AkSoundEngine.GetPlayingIDsFromGameObject(gameObject, ref result, tempPlayingIds);

            // Requiring a non-null activeLayer makes the post behavior run once per stop, since
            // activeLayer is cleared before the switch.
            if (result == 0 && activeLayer != null)
            {
                this.Log($"BGM Stopped.");
                // BGM any type stopped.
                var stopped = activeLayer;

                var postBehavior = activeLayer.State.PostBehavior;
                activeLayer = null;

                switch (postBehavior)
                {
                    case BGMLayerPostBehavior.None:
                        break;

                    case BGMLayerPostBehavior.ClearOverride:
                        // ClearOverride empties the layer without reapplying, so no other layer's
                        // state is set until the next SetBGM call.
                        stopped.State.Set(null, BGMLayerPostBehavior.None);
                        break;

                    case BGMLayerPostBehavior.ClearOverrideAndUpdate:
                        stopped.State.Set(null, BGMLayerPostBehavior.None);
                        // Clearing first lets UpdateState fall back to the next layer down that
                        // has a state, or to stNone.
                        UpdateState();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        
        public LockerSubject SuppressionEffect { get; private set; }

        private void SetupSuppressionEffect()
        {
            // Assigned in Start, so SuppressionEffect is null until this component's Start has
            // run.
            SuppressionEffect = new LockerSubject(() => evSuppressionEffectOn.SetValue(), () => evSuppressionEffectOff.SetValue());
        }

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
            evPlayBgmMain.Post(gameObject);
        }

        public void DisposeSystem()
        {
            evStopBgmMain.Post(gameObject);
        }

        private void OnDestroy()
        {
            stNone.SetValue();
            evSuppressionEffectOff.SetValue();
        }

        public string LoggerName => "BGMSystem";
    }
}
