/*
 * Base for bodies that souls can possess. Possessors are kept in a list whose first entry is the
 * current soul holding authority, and only that soul's input reaches the abstract Operate. A new
 * possessor is pushed to the front and takes authority from the previous one. Leaving the front
 * hands authority to the next soul in line. Acting on the object asks the current player subject
 * to start possessing it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalneNix.Operation
{
    public abstract class DefaultPossessable : MonoBehaviour, IPossessable, IOperatable, IActable
    {
        private List<ISoul> Possessors { get; } = new List<ISoul>();

        public abstract void Operate(OperationInput operation);

        public virtual Vector2 Position => transform.position;

        private PlayerSystem playerSystem;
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

        public virtual ActionInfo ActionInfo => JalneNix.PlayerSystem.PossessableDefaultAction;

        public virtual void Act()
        {
            PlayerSystem.CurrentPlayerSubject.RequestStartPossession(this);
        }

        public virtual bool Possess(ISoul soul)
        {
            return PossessInterrupt(soul);
        }

        protected bool PossessInterrupt(ISoul soul)
        {
            // A soul already in the list is refused, so no soul appears twice.
            if (Possessors.Contains(soul)) return false;

            var previousSoul = CurrentSoul;

            // The insert comes before the callbacks, so CurrentSoul already refers to the new soul
            // when they run.
            Possessors.Insert(0, soul);

            previousSoul?.OnAuthorityLost(this);
            CurrentSoul.OnPossessed(this);
            CurrentSoul.OnAuthorityAcquired(this);

            return true;
        }

        public virtual bool Leave(ISoul soul)
        {
            if (!Possessors.Contains(soul)) return false;

            // When the current soul leaves, the next one in line gains authority: with souls [A,
            // B], A leaving makes B current. Any other soul is removed without a change of
            // authority.
            if (CurrentSoul == soul)
            {
                CurrentSoul.OnAuthorityLost(this);
                CurrentSoul.OnKicked(this);
                Possessors.RemoveAt(0);
                CurrentSoul?.OnAuthorityAcquired(this);
            }
            else
            {
                soul.OnKicked(this);
                Possessors.Remove(soul);
            }

            return true;
        }

        public virtual ISoul CurrentSoul => Possessors.Count > 0 ? Possessors[0] : null;

        public virtual IPossessableInfo PossessableInfo => null;

        public void OperatePossessable(ISoul soul, OperationInput operation)
        {
            if (CurrentSoul == soul)
            {
                Operate(operation);
            }
        }
        
        public virtual float Highlight { get; set; }
    }
}
