/*
 * Keeps one glyph per point of the player's maximum SP on a ring that follows the player's screen
 * position, and shows as many glyphs as the player has current SP. Setting CurrentContext
 * subscribes to that context's player info. OnPlayerInfoChanged grows the glyph list and calls
 * UpdateShowGlyphs, which shows or hides glyphs and posts a consume or recovery sound. Update
 * spins the ring while SP is being consumed, adds noise to the radius, and hides every glyph once
 * SP has been full for more than two seconds. Update does nothing until InternalStart has waited
 * for MainSystem to initialize and has found the canvas.
 */
using System;
using System.Collections.Generic;
using AK.Wwise;
using Cysharp.Threading.Tasks;
using JalneNix.MainSystems.Save;
using Seldemex.Utilities;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Event = AK.Wwise.Event;

namespace JalneNix.UI
{
    public class UISoulGlyphsManager : MonoBehaviour, IGameContextHolder
    {
        [SerializeField] private UISoulGlyph glyphTemplate;
        [SerializeField] private RectTransform glyphsRoot;
        [SerializeField] private Sprite[] glyphSprites;
        [SerializeField] private Event evConsume;
        [SerializeField] private Event evRecovery;

        private readonly List<UISoulGlyph> glyphs = new();

        private Camera mainCamera;

        private Canvas currentCanvas;
        /// <summary>
        /// Kept between 0 and 1. It rises by one per second while SP is consumed and falls by one
        /// per second otherwise, so the ring spins up and down over about one second.
        /// </summary>
        private float currentRadialVelocity;
        private float radialOffset;
        private IDisposable currentContextSubscription;
        private GameContext currentContext;
        private PlayerInfo latestPlayerInfo;
        /// <summary>
        /// Null until the first UpdateShowGlyphs call, so that first call posts no sound.
        /// </summary>
        private int? prevSp;

        private bool fulFilled;
        /// <summary>
        /// Time.time when SP last became full. Update compares it with the current time to hide the
        /// glyphs after two seconds.
        /// </summary>
        private float fulfilledTime;
        public GameContext CurrentContext
        {
            get => currentContext;
            set
            {
                // The value must not be null, because OnNewContext reads its player info straight
                // away.
                currentContext = value;
                OnNewContext(currentContext);
            }
        }

        private void Start()
        {
            InternalStart().Forget();
        }

        private void Update()
        {
            if (!currentCanvas) return;
            var ps = SubsystemManager.GetSystem<PlayerSystem>();
            var consuming = ps.SPChangingRate < 0;

            if (consuming)
            {
                currentRadialVelocity += Time.deltaTime;
                // When consumption starts while SP is full, the pending hide is called off and the
                // glyphs are shown again. The SP passed in equals prevSp, so no sound is posted.
                if (fulFilled && latestPlayerInfo != null)
                {
                    fulFilled = false;
                    UpdateShowGlyphs(latestPlayerInfo.PlayerSP);
                }
            }
            else
            {
                currentRadialVelocity -= Time.deltaTime;
            }

            currentRadialVelocity = Mathf.Clamp01(currentRadialVelocity);

            var num = glyphs.Count;

            if (fulFilled)
            {
                if (Time.time - fulfilledTime > 2f)
                {
                    // This runs on every frame after the two seconds have passed. Hide returns at
                    // once for glyphs that are already hidden.
                    for (var i = 0; i < num; i++)
                    {
                        glyphs[i].Hide().Forget();
                    }
                }
            }

            var radius = 50f;


            // The angle only decreases, so the ring always turns the same way. The speed is at
            // most one radian per second.
            radialOffset += -1f * Time.deltaTime * currentRadialVelocity;

            for (var i = 0; i < num; i++)
            {
                // This spaces the glyphs evenly around the circle. For example, with 4 glyphs,
                // glyph 1 sits a quarter turn past the current offset.
                var rad = (float)i / num * 2f * Mathf.PI + radialOffset;

                var r = radius;
                var var = Mathf.PerlinNoise(rad, i);

                if (consuming)
                {
                    // Mathf.PerlinNoise gives roughly 0 to 1, so while SP is consumed the radius
                    // wobbles between about 50 and 70.
                    r += var * 20f;
                }

                var pos = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * r;
                glyphs[i].SetTargetPosition(pos);
            }

            // If there is no player subject or body, the chain gives null and the root stays where
            // it was.
            var worldPos = ps.CurrentPlayerSubject?.CurrentBody?.Position;

            if (worldPos.HasValue)
            {
                var onScreenPos =
                    RectTransformUtility.WorldToScreenPoint(mainCamera, worldPos.Value);

                // The world point is first projected with the main camera, then mapped into the
                // canvas using the canvas's own camera, so the ring lines up with the player's
                // body on screen.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(currentCanvas.transform as RectTransform,
                    onScreenPos, currentCanvas.worldCamera, out var local);

                glyphsRoot.anchoredPosition = Seldemex.Utilities.Math.UnscaledLerp(glyphsRoot.anchoredPosition, local, 0.5f);
            }
        }

        private async UniTaskVoid InternalStart()
        {
            // The token is cancelled when this component is destroyed, so neither wait can outlive
            // it.
            var ct = this.GetCancellationTokenOnDestroy();

            await UniTask.WaitUntil(() => MainSystem.Instance, cancellationToken: ct);

            if (MainSystem.Instance.Status.Value != MainSystemStatus.Initialized)
            {
                // The status is checked first so that an already initialized system does not wait
                // for a change that never comes.
                await MainSystem.Instance.Status.Where(s => s == MainSystemStatus.Initialized).ToUniTask(true, ct);
            }

            var ps = SubsystemManager.GetSystem<PlayerSystem>();

            currentCanvas = GetComponentInParent<Canvas>();
            mainCamera = Camera.main;
        }

        private void OnNewContext(GameContext ctx)
        {
            // The old subscription is disposed so that a previous context's player info no longer
            // drives the glyphs.
            currentContextSubscription?.Dispose();
            currentContextSubscription =
                ctx.s_PlayerInfo.OnValueChanged.Subscribe(OnPlayerInfoChanged);
        }

        private void OnPlayerInfoChanged(PlayerInfo pi)
        {
            latestPlayerInfo = pi;

            var psp = pi.PlayerMaxSP;
            var sp = pi.PlayerSP;

            // The list only grows. If the maximum SP drops, the extra glyphs are kept and stay
            // hidden because their index is at or above the SP. Sprites repeat in a cycle: with 3
            // sprites, glyph 4 gets sprite 1. glyphSprites must not be empty.
            for (var i = glyphs.Count; i < psp; i++)
            {
                var g = Instantiate(glyphTemplate, glyphsRoot);
                glyphs.Add(g);
                g.Init(glyphSprites[i % glyphSprites.Length]);
            }

            if (sp < psp)
            {
                fulFilled = false;
                UpdateShowGlyphs(sp);
            }
            else if (!fulFilled)
            {
                fulFilled = true;
                UpdateShowGlyphs(sp);
                fulfilledTime = Time.time;
            }
        }

        /// <summary>
        /// sp must not be greater than the number of glyphs. The first sp glyphs are shown and the
        /// rest hidden: for example, sp 3 of 5 shows glyphs 0 to 2 and hides 3 and 4.
        /// </summary>
        private void UpdateShowGlyphs(int sp)
        {
            var n = glyphs.Count;
            if (prevSp.HasValue)
            {
                if (sp < prevSp)
                {
                    evConsume.Post(gameObject);
                }
                else if (sp > prevSp)
                {
                    evRecovery.Post(gameObject);
                }
            }

            prevSp = sp;
            for (var i = 0; i < sp; i++)
            {
                glyphs[i].Show().Forget();
            }

            for (var i = sp; i < n; i++)
            {
                glyphs[i].Hide().Forget();
            }
        }

        private void OnDestroy()
        {
            currentContextSubscription?.Dispose();
        }
    }
}
