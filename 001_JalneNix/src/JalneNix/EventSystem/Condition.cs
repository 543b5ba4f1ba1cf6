/*
 * Boolean conditions over save-game variables, used to gate events on a host object. Each
 * Condition builds its key from the host and a variable scope. It then either reads the stored
 * bool once in Evaluate or follows its reactive property through OnValueChanged. ConditionList
 * combines its entries with And or Or for one-shot checks. It also merges their change streams, so
 * a caller can re-evaluate the whole list whenever any entry changes.
 */
using Ixrolor;
using System;
using UniRx;
using UnityEngine;

namespace JalneNix.EventSystem
{
    /// <summary>
    /// One check: the value under the scoped key, or DefaultValue when the key is absent, must
    /// equal IsTrue.
    /// </summary>
    [System.Serializable]
    public class Condition
    {
        [SerializeField]
        ConditionType ConditionType;
        [SerializeField]
        string VariableKey;
        [SerializeField]
        bool DefaultValue;
        /// <summary>
        /// Expected value; setting it to false inverts the check, so a stored false then evaluates
        /// to true.
        /// </summary>
        [SerializeField]
        bool IsTrue = true;
        System.IDisposable CurrentSubscriptionOfReactiveProperty;

        /// <summary>
        /// Drops the previous subscription before following the host's property, so repeated calls
        /// keep a single live forward into the shared subject; a null host only drops it.
        /// </summary>
        void UpdateSubscription(JalneNixObject host)
        {
            if (CurrentSubscriptionOfReactiveProperty != null)
            {
                CurrentSubscriptionOfReactiveProperty.Dispose();
            }
            if (host != null)
            {
                CurrentSubscriptionOfReactiveProperty = GetReactiveProperty(host).Subscribe(a =>
                {
                    Debug.Log("Condition: OnValueChanged");
                    _OnValueChanged.OnNext(a);
                });
            }
        }

        Subject<bool> _OnValueChanged = new Subject<bool>();
        /// <summary>
        /// Each call rebinds to the given host but returns the same subject, so earlier subscribers
        /// also receive values from the newly bound host.
        /// </summary>
        public System.IObservable<bool> OnValueChanged(JalneNixObject host)
        {
            UpdateSubscription(host);
            return _OnValueChanged;
        }
        /// <summary>
        /// Local and event variables are scoped through the host, with event ones under an extra
        /// prefix; global variables use the raw key.
        /// </summary>
        string GetKey(JalneNixObject host)
        {
            switch (ConditionType)
            {
                case ConditionType.LocalVariable:
                    return JalneNixObject.GetLocalVariableKey(host, VariableKey);
                case ConditionType.EventVariable:
                    return JalneNixObject.GetLocalVariableKey(host, "!EventVariable/" + VariableKey);
                case ConditionType.GlobalVariable:
                    return VariableKey;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        UniRx.ReactiveProperty<bool> GetReactiveProperty(JalneNixObject host)
        {
            var key = GetKey(host);
            var defaultValue = DefaultValue;
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
            return saveSystem.GameContext.GetReactiveProperty<bool>(key, defaultValue);
        }

        /// <summary>
        /// A missing key falls back to DefaultValue before the comparison with IsTrue.
        /// </summary>
        public bool Evaluate(JalneNixObject host)
        {
            var key = GetKey(host);
            var defaultValue = DefaultValue;
            var value = defaultValue;
            var saveSystem = SubsystemManager.GetSystem<SaveSystem>();
            if (saveSystem.GameContext.HasKeyBool(key))
            {
                value = saveSystem.GameContext.GetBool(key, DefaultValue);
            }
            return value == IsTrue;
        }
    }

    [System.Serializable]
    public class ConditionList : Malee.List.ReorderableArray<Condition>
    {
        public enum ConditionOperator
        {
            And,
            Or,
        }
        [SerializeField]
        ConditionOperator Operator;

        public System.IObservable<Unit> OnValueChanged(JalneNixObject host)
        {
            // Re-subscribes every condition to this host and merges their streams, mapped to Unit
            // because callers re-evaluate the list anyway; an empty list yields a stream that
            // never fires.
            if (Count > 0)
            {
                var result = this[0].OnValueChanged(host);
                for (int i = 1; i < Count; i++)
                {
                    result = Observable.Merge(result, this[i].OnValueChanged(host));
                }

                return result.Select(_ => Unit.Default);
            }
            return Observable.Never<Unit>();
        }

        /// <summary>
        /// Seeds the result with the operator's identity (true for And, false for Or) and stops at
        /// the first deciding condition. An empty list therefore gives true for And and false for
        /// Or, and conditions after a short-circuit are not evaluated.
        /// </summary>
        public bool Evaluate(JalneNixObject host)
        {
            bool result;
            switch (Operator)
            {
                case ConditionOperator.And:
                    result = true;
                    break;
                case ConditionOperator.Or:
                    result = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            foreach (var condition in this)
            {
                if (Operator == ConditionOperator.And)
                {
                    result &= condition.Evaluate(host);
                    if (!result)
                    {
                        break;
                    }
                }
                else if (Operator == ConditionOperator.Or)
                {
                    result |= condition.Evaluate(host);
                    if (result)
                    {
                        break;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            return result;
        }
    }
}
