// Stand-in for UnityEngine.Playables: assets, behaviours, script playables and the graph they live in.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => double.PositiveInfinity;
        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
    }

    // Callbacks a PlayableDirector calls: graph start/stop, play/pause as its clip starts/ends, each frame Prepare/Process.
    public abstract class PlayableBehaviour : ICloneable
    {
        public virtual void OnGraphStart(Playable playable)
        {
        }

        public virtual void OnGraphStop(Playable playable)
        {
        }

        public virtual void OnBehaviourPlay(Playable playable, FrameData info)
        {
        }

        public virtual void OnBehaviourPause(Playable playable, FrameData info)
        {
        }

        public virtual void PrepareFrame(Playable playable, FrameData info)
        {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>
    /// This struct has no fields, so behaviours get none of the per-frame values that Unity's
    /// FrameData carries, such as deltaTime and weight.
    /// </summary>
    public struct FrameData
    {
    }

    public struct PlayableGraph
    {
        internal List<PlayableBehaviour> m_Behaviours;

        internal static PlayableGraph Create() => new PlayableGraph { m_Behaviours = new List<PlayableBehaviour>() };
    }

    public struct Playable
    {
        internal PlayableBehaviour m_Behaviour;
        internal PlayableGraph m_Graph;
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private Playable m_Playable;

        // A copy of template (Clone), or a new T when template is null.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // inputCount is ignored here, whereas Unity gives the new playable that many inputs.
            var behaviour = template != null ? (T)template.Clone() : new T();
            graph.m_Behaviours?.Add(behaviour);
            return new ScriptPlayable<T> { m_Playable = new Playable { m_Behaviour = behaviour, m_Graph = graph } };
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, null, inputCount);

        public T GetBehaviour() => (T)m_Playable.m_Behaviour;

        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.m_Playable;
    }
}
