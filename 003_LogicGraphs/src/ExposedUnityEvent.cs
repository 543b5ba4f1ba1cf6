using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Seldemex.Utilities
{
    /// <summary>
    /// UnityEvent-like list of calls whose targets are exposed references, so an asset can call
    /// methods on scene objects that the given resolver supplies.
    /// </summary>
    [Serializable]
    public class ExposedUnityEvent
    {
        [SerializeField] private List<Call> calls = new List<Call>();

        /// <summary>
        /// Runs the calls in list order. A call whose target does not resolve or whose method is
        /// not found is skipped.
        /// </summary>
        public void Invoke(IExposedPropertyTable resolver)
        {
            foreach (var call in calls) call.Invoke(resolver);
        }

        private enum ArgumentMode
        {
            Void,
            Bool,
            Int,
            Float,
            String
        }

        [Serializable]
        private class Call
        {
            [SerializeField] private ExposedReference<Object> target;
            [SerializeField] private string methodName;
            [SerializeField] private ArgumentMode mode;
            [SerializeField] private bool boolArgument;
            [SerializeField] private int intArgument;
            [SerializeField] private float floatArgument;
            [SerializeField] private string stringArgument;

            public void Invoke(IExposedPropertyTable resolver)
            {
                var t = target.Resolve(resolver);
                if (!t) return;

                // The method is looked up by name and the one static argument's type.
                var (type, arg) = mode switch
                {
                    ArgumentMode.Bool => (typeof(bool), (object)boolArgument),
                    ArgumentMode.Int => (typeof(int), intArgument),
                    ArgumentMode.Float => (typeof(float), floatArgument),
                    ArgumentMode.String => (typeof(string), stringArgument),
                    _ => (null, null)
                };
                var types = type == null ? Type.EmptyTypes : new[] { type };
                var method = t.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
                method?.Invoke(t, type == null ? null : new[] { arg });
            }
        }
    }
}
