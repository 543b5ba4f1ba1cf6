/*
 * Holds a state as one tag per group, and tests it against inspector-set conditions combined with
 * And or Or.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Skeu
{
    public class StateTag : IReadOnlyStateTag
    {
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public IReadOnlyDictionary<string, string> Tags => tags;

        /// <summary>
        /// Overwrites any existing tag in the group, so a group never holds two tags at once.
        /// </summary>
        public void SetTag(string group, string state)
        {
            if (tags.ContainsKey(group))
                tags[group] = state;
            else
                tags.Add(group, state);
        }

        /// <summary>
        /// Returns null for a group that was never set.
        /// </summary>
        public string GetTag(string group)
        {
            if (tags.ContainsKey(group))
                return tags[group];
            return null;
        }
    }

    [Serializable]
    public class StateTagEvaluator
    {
        [SerializeField]
        private StateTagOperatorType operatorType;

        [SerializeField]
        private StateTagCondition[] conditions = new[] 
            { new StateTagCondition() { invert = false, group = "Visibility", tag = "Show" } };

        public StateTagEvaluator()
        {
        }

        public StateTagEvaluator(StateTagOperatorType operatorType, params StateTagCondition[] conditions)
        {
            this.operatorType = operatorType;
            this.conditions = conditions;
        }

        /// <summary>
        /// With no conditions, And yields true and Or yields false. For example, Visibility=Show
        /// and Basic=Inactive, tested against Visibility==Show and Basic==Active, gives false under
        /// And and true under Or.
        /// </summary>
        public bool Evaluate(StateTag tag)
        {
            var all = true;
            var any = false;
            foreach (var condition in conditions)
            {
                if (condition.Evaluate(tag))
                {
                    if (!any)
                        any = true;
                }
                else
                {
                    if (all)
                        all = false;
                }
            }

            switch (operatorType)
            {
                case StateTagOperatorType.And:
                    return all;
                case StateTagOperatorType.Or:
                    return any;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    [Serializable]
    public class StateTagCondition
    {
        [SerializeField]
        public bool invert;

        [SerializeField]
        public string group;

        [SerializeField]
        public string tag;

        /// <summary>
        /// A missing group reads as null, so it fails any non-null tag; invert flips the result.
        /// For example, Visibility=Hidden passes {Visibility, Show, invert}.
        /// </summary>
        public bool Evaluate(StateTag tag)
        {
            var state = tag.GetTag(this.group) == this.tag;
            return invert ? !state : state;
        }
    }
}
