// Stand-in support: Unity message methods found by reflection (any visibility, inherited), cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Lifecycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Lifecycle> s_Cache = new Dictionary<Type, Lifecycle>();

        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

        public static Lifecycle Of(Type type)
        {
            if (s_Cache.TryGetValue(type, out var found)) return found;
            var l = new Lifecycle
            {
                Awake = FindMethod(type, "Awake", null),
                OnEnable = FindMethod(type, "OnEnable", null),
                Start = FindMethod(type, "Start", null),
                FixedUpdate = FindMethod(type, "FixedUpdate", null),
                Update = FindMethod(type, "Update", null),
                LateUpdate = FindMethod(type, "LateUpdate", null),
                OnDisable = FindMethod(type, "OnDisable", null),
                OnDestroy = FindMethod(type, "OnDestroy", null),
            };
            s_Cache[type] = l;
            return l;
        }

        public bool Ticks => Start != null || FixedUpdate != null || Update != null || LateUpdate != null;

        // The most derived instance method of that name taking no argument, or one argument when arg is given.
        public static MethodInfo FindMethod(Type type, string name, object arg)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo withArg = null;
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0) return m;
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType || ps[0].HasDefaultValue : ps[0].ParameterType.IsInstanceOfType(arg)))
                    {
                        withArg = m;
                    }
                }
                if (withArg != null) return withArg;
            }
            return null;
        }

        // Calls a message method; an exception is logged and does not propagate.
        public static object Call(object target, MethodInfo method, object arg = null)
        {
            if (method == null) return null;
            try
            {
                var args = method.GetParameters().Length == 0 ? null : new[] { arg };
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }
    }
}
