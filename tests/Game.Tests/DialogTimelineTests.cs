/*
 * Builds a timeline in code with one DialogTrack holding a one-second DialogClip, binds that track
 * to a SimpleTextDialogProvider and plays it through a PlayableDirector. After ten engine steps
 * and a stop, it checks from the engine log which graph callbacks the clip's behaviour received
 * and in what order they first appeared.
 */
using System.Linq;
using Ixrolor.Dialog;
using Ixrolor.Dialog.Playables;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.StandIn;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J42: a DialogTrack clip's behaviour receives the graph callbacks as the director plays it.
    /// </summary>
    public class DialogTimelineTests
    {
        [Fact]
        public void J42_DialogClipBehaviourReceivesGraphCallbacks()
        {
            TestUtil.FreshEngine();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            var track = timeline.CreateTrack<DialogTrack>(null, "Dialog");
            track.CreateClip<DialogClip>().duration = 1;
            var provider = new GameObject("Provider").AddComponent<SimpleTextDialogProvider>();
            var directorObject = new GameObject("Director");
            // The director object stays inactive until the asset and the track binding are both
            // set, so when it is switched on at 302 the director starts with the timeline and the
            // provider already in place.
            directorObject.SetActive(false);
            var director = directorObject.AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.SetGenericBinding(track, provider);
            directorObject.SetActive(true);

            Engine.Step(10);
            director.Stop();

            // Only messages that start with "On" or end with "Frame" count as callbacks; Distinct
            // collapses the per-frame repeats of PrepareFrame and ProcessFrame and keeps each name
            // at its first appearance.
            var calls = Engine.LogMessages.Select(m => m.Message)
                .Where(m => m.StartsWith("On") || m.EndsWith("Frame")).Distinct().ToList();
            Assert.Equal(new[] { "OnGraphStart", "OnBehaviourPlay", "PrepareFrame", "ProcessFrame", "OnBehaviourStop", "OnGraphStop" }, calls);
        }
    }
}
