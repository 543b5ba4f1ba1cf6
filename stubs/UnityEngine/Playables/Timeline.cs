// Stand-in for UnityEngine.Timeline: timeline, tracks and clips built in code, with the track attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        None = 0
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    public class TimelineClip
    {
        public Object asset { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
    }

    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public override double duration => m_Tracks.SelectMany(t => t.GetClips()).Select(c => c.end).DefaultIfEmpty(0).Max();
        public override IEnumerable<PlayableBinding> outputs => m_Tracks.SelectMany(t => t.outputs);

        /// <summary>
        /// parent is ignored, so every track goes into the top-level list; Unity nests the new
        /// track under parent when it is not null.
        /// </summary>
        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset, new()
        {
            var track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            m_Tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks.ToArray();

        // The director builds the clips' playables itself.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => new Playable { m_Graph = graph };
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public override IEnumerable<PlayableBinding> outputs => new[]
        {
            new PlayableBinding { streamName = name, sourceObject = this }
        };

        public IEnumerable<TimelineClip> GetClips() => m_Clips.ToArray();

        // A new clip after the last one, as long as its asset's finite duration or 5 seconds.
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = CreateInstance<T>();
            double length = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset,
                start = m_Clips.Select(c => c.end).DefaultIfEmpty(0).Max(),
                duration = double.IsInfinity(length) || length <= 0 ? 5 : length,
            };
            m_Clips.Add(clip);
            return clip;
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => new Playable { m_Graph = graph };
    }
}
