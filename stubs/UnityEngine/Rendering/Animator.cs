// Stand-in for UnityEngine.Animator, AnimatorStateInfo, AnimatorUpdateMode: parameters and current state kept; no clip plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public float normalizedTime { get; internal set; }

        public bool IsName(string name) => this.name == name;
    }

    public class Animator : Behaviour
    {
        // Bools, floats and triggers by name; a set trigger reads as true until consumed.
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [System.NonSerialized] private AnimatorStateInfo state;

        public AnimatorUpdateMode updateMode { get; set; }

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;

        public void SetTrigger(string name) => parameters[name] = true;

        /// <summary>
        /// layer is ignored: this stub keeps one state for all layers, and
        /// GetCurrentAnimatorStateInfo returns that state for any layerIndex.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            state = new AnimatorStateInfo { name = stateName, normalizedTime = normalizedTime };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
    }
}
