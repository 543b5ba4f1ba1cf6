// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke run by the stand-in frame loop.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = Lifecycle.FindMethod(GetType(), methodName, value);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, BindingFlags.DoNotWrapExceptions, null,
                method.GetParameters().Length == 0 ? null : new[] { value }, null);
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.m_MethodName == methodName);
        /// <summary>
        /// The predicate matches every entry, including the ones started by Invoke and
        /// InvokeRepeating, so this also stops pending invokes; in Unity only CancelInvoke stops
        /// them and StopAllCoroutines leaves them running.
        /// </summary>
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var routine = InvokeRoutine(methodName, time, repeatRate);
            Coroutines.Start(this, routine, "Invoke:" + methodName, false);
        }

        public void CancelInvoke() => Coroutines.Stop(this, c => c.m_MethodName != null && c.m_MethodName.StartsWith("Invoke:"));
        public void CancelInvoke(string methodName) => Coroutines.Stop(this, c => c.m_MethodName == "Invoke:" + methodName);
        public bool IsInvoking(string methodName) => Coroutines.IsRunning(this, "Invoke:" + methodName);

        private IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
        {
            if (time > 0f) yield return new WaitForSeconds(time);
            else yield return null;
            do
            {
                var method = Lifecycle.FindMethod(GetType(), methodName, null);
                if (method == null)
                {
                    Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called.");
                    yield break;
                }
                Lifecycle.Call(this, method);
                if (repeatRate < 0f) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
            while (true);
        }

        public static void print(object message) => Debug.Log(message);
    }
}
