// Stand-in for UnityEngine.VFX.VisualEffect: exposed properties kept, no particles (aliveParticleCount 0).
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public int aliveParticleCount => 0;

        public void SetFloat(string name, float f) => floats[name] = f;

        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
    }
}
