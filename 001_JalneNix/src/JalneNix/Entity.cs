/*
 * Models a damageable, possessable entity with hit points. Attack filters hits by entity type and
 * owner, scales attack power by Defense, and writes HP, whose setter runs HPCheck. When HP is zero
 * or below, OnDeath decides whether Kill destroys the GameObject, and it agrees only once.
 * Initialize sets HP to DefaultHP at most once, either when called directly or from Start when
 * initializeOnStart is set.
 */
using Cysharp.Threading.Tasks;
using JalneNix.Interaction;
using JalneNix.Operation;
using UnityEngine;

namespace JalneNix
{
    public abstract class Entity : DefaultPossessable, IDamageable, IInitializable
    {
        [SerializeField] private bool initializeOnStart = false;

        [SerializeField] private bool _IsPossessableWithActable = false;
        
        [SerializeField] protected PossessableInfoAsset possessableInfo = null;

        private float hp;

        protected abstract EntityType SelfEntityType { get; }

        /// <summary>
        /// Null when the entity cannot be acted on, so no default possession action is offered.
        /// </summary>
        public override ActionInfo ActionInfo => IsPossessableWithActable ? PlayerSystem.PossessableDefaultAction : null;

        protected virtual bool IsPossessableWithActable
        {
            get => _IsPossessableWithActable;
            set => _IsPossessableWithActable = value;
        }

        public override IPossessableInfo PossessableInfo => this.possessableInfo;

        public virtual float HP
        {
            get => hp;
            protected set
            {
                hp = value;
                HPCheck();
            }
        }

        protected virtual float Defense { get; set; } = 0;

        public EffectStateMask Effects { get; set; }

        /// <summary>
        /// Does nothing unless IsPossessableWithActable is true; otherwise the current player
        /// subject asks to take over this entity.
        /// </summary>
        public override void Act()
        {
            if (!IsPossessableWithActable) return;

            if (this.PlayerSystem)
            {
                this.PlayerSystem.CurrentPlayerSubject.RequestStartPossession(this);
            }
        }
        

        /// <summary>
        /// Returns whether the attack landed. The hit effect spawns before HP drops, and OnDamaged
        /// still runs after an HP write that led to Kill, because Unity's Destroy takes effect at
        /// the end of the frame.
        /// </summary>
        public bool Attack(Attack attack)
        {
            bool isHit = IsHit(attack);
            if (isHit)
            {
                if (SpawnHitEffectWhenDamaged)
                {
                    InteractionEffectSpawner.Instance.SpawnHitEffect(transform.position);
                }
                
                HP -= DetermineDamage(attack);
                OnDamaged(attack);
            }

            return isHit;
        }

        protected virtual void OnDamaged(Attack attack)
        {
            
        }

        protected virtual float DefaultHP { get; } = 5;
        protected virtual bool SpawnHitEffectWhenDamaged { get; set; } = true;
        
        protected virtual bool IsHit(Attack attack)
        {
            // Attacks or targets of type None never hit, an entity never hits its own GameObject,
            // and attacks from the same entity type are ignored.
            if (attack.OwnerEntityType == EntityType.None || SelfEntityType == EntityType.None) return false;
            if (attack.Owner == this.gameObject) return false;
            return attack.OwnerEntityType != SelfEntityType;
        }

        protected virtual float DetermineDamage(Attack attack)
        {
            // Damage is power divided by (Defense + 1): power 10 deals 10 at Defense 0, 5 at
            // Defense 1 and 2 at Defense 4.
            return attack.Power * (1f / (Defense + 1f));
        }

        protected virtual void HPCheck()
        {
            if (HP <= 0)
            {
                if (OnDeath())
                {
                    Kill();
                }
            }
        }

        protected void Kill()
        {
            Destroy(gameObject);
        }

        private bool IsDying { get; set; } = false;
        /// <summary>
        /// IsDying makes this return true only on the first call, so later HP writes at or below
        /// zero do not call Kill again. A possessing player subject is sent back to its default
        /// body first.
        /// </summary>
        protected virtual bool OnDeath()
        {
            if (IsDying) return false;
            IsDying = true;
            if (CurrentSoul is PlayerSubject playerSubject)
            {
                playerSubject.BackToDefaultBody();
            }

            return true;
        }

        protected virtual void Start() 
        {
            if (initializeOnStart)
            {
                Initialize().Forget();
            }
        }

        protected bool IsInitialized { get; private set; } = false;
        public UniTask Initialize()
        {
            if (IsInitialized) return UniTask.CompletedTask;
            IsInitialized = true;

            InternalInitialize();

            return UniTask.CompletedTask;
        }

        protected virtual void InternalInitialize()
        {
            // Goes through the HP setter, so a DefaultHP of zero or below triggers death at once.
            HP = DefaultHP;
        }
    }
}
