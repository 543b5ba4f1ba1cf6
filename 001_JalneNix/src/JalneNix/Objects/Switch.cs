/*
 * A physical pressure switch. Each physics step it sums the impulses of bodies pressing on it and
 * turns that into a push rate between 0 and 1. It moves its body toward DefaultPosition plus
 * PushPosition in proportion to that rate, and flips its circuit activator when the rate crosses
 * 0.8. Initialize must run first: it caches components, records the rest position and restores the
 * rate from the saved flag. FixedUpdate does nothing until then.
 */
using JalneNix.Circuit;
using JalneNix.MainSystems.Save;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Cysharp.Threading.Tasks;


namespace JalneNix.Objects
{
    [RequireComponent(typeof(CircuitDefaultActivator), typeof(Rigidbody2D), typeof(SpriteRenderer))]
    public class Switch : MonoBehaviour, IInitializable
    {
        CircuitDefaultActivator _Activator;
        Rigidbody2D _Rigidbody2D;
        SpriteRenderer _SpriteRenderer;
        bool IsIntialized = false;
        float _PushRate = 0f;
        /// <summary>
        /// Every write is clamped, so the rate stays within 0 to 1 however large the force or
        /// PushBack.
        /// </summary>
        float PushRate { get { return _PushRate; } set { _PushRate = Mathf.Clamp01(value); } }
        [SerializeField] ObjectId _ObjectID = default;
        [SerializeField] bool SaveState = false;
        [SerializeField, Min(0)] float PushDrag = 1f;
        [SerializeField] float PushBack = 0.1f;
        bool IsActive = false;
        string IsActiveKey => $"{_ObjectID}/IsActive";
        [SerializeField] Vector2 PushPosition = Vector2.zero;
        Vector2 DefaultPosition = default;
        float TempPushForce = 0f;

        protected SaveSystem SaveSystem
        {
            get
            {
                if (saveSystem == null) saveSystem = SubsystemManager.GetSystem<SaveSystem>();
                return saveSystem;
            }
        }

        SaveSystem saveSystem;

        int contactCount;
        /// <summary>
        /// GetContacts fills at most this many entries; contacts beyond 20 are not counted.
        /// </summary>
        ContactPoint2D[] contacts = new ContactPoint2D[20];

        public UniTask Initialize()
        {
            _Activator = GetComponent<CircuitDefaultActivator>();
            _SpriteRenderer = GetComponent<SpriteRenderer>();
            _Rigidbody2D = GetComponent<Rigidbody2D>();
            DefaultPosition = transform.position;
            IsIntialized = true;

            // The saved flag is read whenever it exists, regardless of SaveState. Only PushRate is
            // restored, and IsActive stays false, so the activator is switched by the first
            // UpdatePush that sees the rate above 0.8.
            if (SaveSystem.GameContext.HasKeyBool(IsActiveKey))
            {
                if (SaveSystem.GameContext.GetBool(IsActiveKey))
                {
                    PushRate = 1f;
                }
                else
                {
                    PushRate = 0f;
                }
            }
            return UniTask.CompletedTask;
        }

        void Update()
        {
        }

        void FixedUpdate()
        {
            if (!IsIntialized) return;
            contactCount = _Rigidbody2D.GetContacts(contacts);
            Vector2 totalForce = Vector2.zero;
            for (int i = 0; i < contactCount; i++)
            {
                totalForce += contacts[i].normal * contacts[i].normalImpulse;
            }
            // The vector is multiplied with w of 0, so only the switch's rotation and scale apply.
            // Only a negative local y counts as pressure.
            totalForce = transform.worldToLocalMatrix * totalForce;
            float force = Mathf.Abs(Mathf.Min(0, totalForce.y));
            // The impulse is capped at 0.1 and scaled to 0 to 1, then smoothed against the
            // previous step with a factor of 0.2.
            force = Mathf.Clamp(force, 0, 0.1f) * 10f;
            force = Mathf.Lerp(TempPushForce, force, 0.2f);
            TempPushForce = force;
            // With PushDrag 1 and PushBack 0.1, a steady full force adds 0.5 and removes 0.1 per
            // step, going above 0.8 on the third step. With no load, the rate falls by 0.1 per
            // step.
            PushRate += force * (1f / (PushDrag + 1f));
            PushRate -= PushBack;
            UpdatePush();
        }

        void UpdatePush()
        {
            _Rigidbody2D.MovePosition(DefaultPosition + PushPosition * PushRate);
            // Edge-triggered: the activator and the saved flag change only when the rate crosses
            // 0.8, not on every step.
            bool IsActiveOnThisFrame = PushRate > 0.8f;
            if (!IsActive & IsActiveOnThisFrame)
            {
                IsActive = true;
                _Activator.IsActive = true;
                if (SaveState)
                {
                    SaveActiveState();
                }
            }
            if (IsActive && !IsActiveOnThisFrame)
            {
                IsActive = false;
                _Activator.IsActive = false;
                if (SaveState)
                {
                    SaveActiveState();
                }
            }
        }

        void SaveActiveState()
        {
            if (!SaveState)
            {
                return;
            }
            SaveSystem.GameContext.SetBool($"{_ObjectID}/IsActive", IsActive);
        }

        void OnDrawGizmos()
        {
            if (IsIntialized)
            {
                for (int i = 0; i < contactCount; i++)
                {
                    Gizmos.DrawRay(contacts[i].point, contacts[i].normal * contacts[i].normalImpulse);
                }
            }
        }

        /// <summary>
        /// These set the rate directly. It takes effect at the next FixedUpdate, where force and
        /// PushBack then act on it.
        /// </summary>
        public void Push() => PushRate = 1f;
        public void Unpush() => PushRate = 0f;
    }
}
