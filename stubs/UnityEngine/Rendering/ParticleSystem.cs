// Stand-in for UnityEngine.ParticleSystem and its modules: play state and module values kept, no particles.
namespace UnityEngine
{
    /// <summary>
    /// Unity also defines StopEmittingAndClear, which clears the live particles; only StopEmitting
    /// is here.
    /// </summary>
    public enum ParticleSystemStopBehavior
    {
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        private float rateOverTimeMultiplier = 10f;
        private Vector3 shapeScale = Vector3.one;
        private Sprite shapeSprite;

        /// <summary>
        /// A new system reports not playing until Play is called, while in Unity one with
        /// playOnAwake set, its default, plays once awake.
        /// </summary>
        [System.NonSerialized] private bool playing;

        public bool isPlaying => playing;

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => playing = false;

        public void Emit(int count)
        {
        }

        // As Unity: a module is a struct handle; writes through it reach the system.
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }

            public float rateOverTimeMultiplier
            {
                get => system.rateOverTimeMultiplier;
                set => system.rateOverTimeMultiplier = value;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) => this.system = system;

            public Vector3 scale
            {
                get => system.shapeScale;
                set => system.shapeScale = value;
            }

            public Sprite sprite
            {
                get => system.shapeSprite;
                set => system.shapeSprite = value;
            }
        }
    }
}
