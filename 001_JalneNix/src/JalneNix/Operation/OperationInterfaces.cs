/*
 * Control contracts. An operatable has a 2D position and takes input, and an actable exposes
 * action info and acts. A possessable combines both and adds possess, leave, current soul and
 * highlight members. A soul reports its type and current body and receives callbacks for authority
 * gained or lost, possession and being kicked.
 */
using UnityEngine;

namespace JalneNix.Operation
{
    public interface IActable
    {
        ActionInfo ActionInfo { get; }
        void Act();
    }

    public interface IOperatable
    {
        Vector2 Position { get; }
        void Operate(OperationInput _operation);
    }

    public interface IPossessable : IOperatable, IActable
    {
        bool Possess(ISoul soul);
        bool Leave(ISoul soul);
        ISoul CurrentSoul { get; }
        IPossessableInfo PossessableInfo { get; }
        void OperatePossessable(ISoul soul, OperationInput operation);
        float Highlight { get; set; }
    }

    public interface ISoul
    {
        SoulType SoulType { get; }
        IPossessable CurrentBody { get; }
        void OnAuthorityAcquired(IPossessable target);
        void OnAuthorityLost(IPossessable target);
        void OnPossessed(IPossessable target);
        void OnKicked(IPossessable target);
    }
}
