// Stand-in for UnityEngine.Playables.PlayableDirector: plays an asset's clips on game time, calling their behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> s_Playing = new List<PlayableDirector>();

        // One clip's (or the whole asset's) behaviour, the time it covers and its track's binding key.
        private sealed class Entry
        {
            public Playable Playable;
            public double Start, End;
            public Object Track;
            public bool Playing;
        }

        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        [NonSerialized] private List<Entry> m_Entries;
        [NonSerialized] private PlayableGraph m_Graph;

        static PlayableDirector()
        {
            // Directors advance after Update, as in Unity.
            Engine.PreLateUpdate += () =>
            {
                foreach (var director in s_Playing.ToArray())
                {
                    try
                    {
                        // The director always advances by scaled Time.deltaTime here; Unity's
                        // timeUpdateMode, which can choose unscaled time, the DSP clock or manual
                        // updates, has no counterpart in this stub.
                        director.Advance(Time.deltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, director);
                    }
                }
            };
        }

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        // Unity's default: play on enable when an asset is set.
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public PlayState state => s_Playing.Contains(this) ? PlayState.Playing : PlayState.Paused;
        private double duration => playableAsset != null ? playableAsset.duration : 0;

        public void SetGenericBinding(Object key, Object value) => m_Bindings[key] = value;

        private Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out var value) ? value : null;

        // Builds the graph (OnGraphStart on every behaviour) unless one is built; clips then play from the next frame.
        public void Play()
        {
            if (playableAsset == null || !isActiveAndEnabled) return;
            if (m_Entries == null) Build();
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        // Pauses the playing clips' behaviours, stops the graph and rewinds.
        public void Stop()
        {
            s_Playing.Remove(this);
            if (m_Entries == null) return;
            var entries = m_Entries;
            m_Entries = null;
            foreach (var e in entries.Where(e => e.Playing)) e.Playable.m_Behaviour.OnBehaviourPause(e.Playable, new FrameData());
            foreach (var e in entries) e.Playable.m_Behaviour.OnGraphStop(e.Playable);
            time = 0;
        }

        // Evaluates the current time without advancing it.
        public void Evaluate()
        {
            if (m_Entries == null && playableAsset != null) Build();
            if (m_Entries != null) Process();
        }

        private void OnEnable()
        {
            if (playOnAwake) Play();
        }

        private void OnDisable() => Stop();

        private void Build()
        {
            m_Graph = PlayableGraph.Create();
            m_Entries = new List<Entry>();
            if (playableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.GetOutputTracks())
                {
                    foreach (var clip in track.GetClips())
                    {
                        if (!(clip.asset is IPlayableAsset asset)) continue;
                        m_Entries.Add(new Entry { Playable = asset.CreatePlayable(m_Graph, gameObject), Start = clip.start, End = clip.end, Track = track });
                    }
                }
            }
            else
            {
                var binding = playableAsset.outputs.FirstOrDefault();
                m_Entries.Add(new Entry { Playable = playableAsset.CreatePlayable(m_Graph, gameObject), Start = 0, End = playableAsset.duration, Track = binding.sourceObject });
            }
            // Clips whose playable has no behaviour, meaning any playable not made through
            // ScriptPlayable, are dropped here, so only script clips run; Unity also plays its
            // built-in clip types, such as animation and audio clips.
            m_Entries.RemoveAll(e => e.Playable.m_Behaviour == null);
            foreach (var e in m_Entries) e.Playable.m_Behaviour.OnGraphStart(e.Playable);
        }

        private void Advance(float deltaTime)
        {
            if (m_Entries == null || !this || !isActiveAndEnabled) return;
            time += deltaTime;
            double length = duration;
            if (time >= length)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.None:
                        Stop();
                        return;
                    case DirectorWrapMode.Loop:
                        time = length > 0 ? time % length : 0;
                        break;
                    default:
                        time = length;
                        break;
                }
            }
            Process();
        }

        // Clips covering the time play, the others pause; the playing ones get PrepareFrame and ProcessFrame.
        private void Process()
        {
            foreach (var e in m_Entries.ToArray())
            {
                var b = e.Playable.m_Behaviour;
                bool active = time >= e.Start && (time < e.End || (time >= duration && e.End >= duration));
                var info = new FrameData();
                if (active && !e.Playing)
                {
                    e.Playing = true;
                    b.OnBehaviourPlay(e.Playable, info);
                }
                else if (!active && e.Playing)
                {
                    e.Playing = false;
                    b.OnBehaviourPause(e.Playable, info);
                }
                if (!active) continue;
                b.PrepareFrame(e.Playable, info);
                b.ProcessFrame(e.Playable, info, GetGenericBinding(e.Track));
            }
        }
    }
}
