/*
 * Drives a started game through area loading, warping, area-name display, camera tracking,
 * environment fades, time freezing and BGM layering, over four areas in a row that are built in
 * code. The constructor takes a fresh MainSystem prefab, adds one layout node per area whose
 * dependencies are its direct neighbours, and registers a scene builder for each name. StartAt
 * then instantiates that prefab and awaits Initialize with a save unit pointing at an area's SP0.
 * Most tests step the engine until Settled holds, check loaded scenes and subsystem state, and end
 * with NoErrors; Dispose ends the game after each test.
 */
using System;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Ixrolor;
using JalneNix;
using JalneNix.Environment;
using JalneNix.Ixrolor;
using JalneNix.MainSystems;
using JalneNix.MainSystems.Save;
using JalneNix.Objects;
using JalneNix.Wwise;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using Object = UnityEngine.Object;
using State = AK.Wwise.State;

namespace Game.Tests
{
    /// <summary>
    /// J09-J15: a started game (the host's MainSystem prefab) over four areas in a row, AreaA..AreaD, 100 units apart, each depending on its
    /// neighbours.
    /// </summary>
    public class WorldTests : IDisposable
    {
        /// <summary>
        /// The order matters: index i sets both the neighbour relation and the x offset 100·i, so
        /// AreaA sits at 0 and AreaD at 300.
        /// </summary>
        private static readonly string[] Names = { "AreaA", "AreaB", "AreaC", "AreaD" };
        /// <summary>
        /// The constructor edits this prefab's layout before StartAt makes any instance of it, so
        /// every instance sees the four nodes.
        /// </summary>
        private readonly GameObject mainPrefab;

        public WorldTests()
        {
            mainPrefab = FreshGame();
            // As the process starts: the Discord client the prefab's activity updater uses.
            RunHooks(RuntimeInitializeLoadType.BeforeSplashScreen);
            var layout = Get<AreaLayout>(mainPrefab.GetComponent<MainSystem>(), "areaLayout");
            for (int i = 0; i < Names.Length; i++)
            {
                // Each lambda captures this per-iteration copy; capturing i would make every
                // builder and dependency filter see its final value, 4.
                int index = i;
                // Names whose index differs by exactly one are kept: AreaA gets {AreaB}, AreaB
                // gets {AreaA, AreaC}, AreaD gets {AreaC}. The tests expect direct dependencies as
                // Essential and those two steps away as Optional.
                layout.Areas.Add(new AreaLayoutNode
                {
                    AreaName = Names[i], NodeGuid = Names[i],
                    Dependencies = Names.Where((_, j) => Math.Abs(j - index) == 1).ToArray()
                });
                // Loading a scene by this name runs BuildArea for its index, so the area content
                // exists only as code.
                SceneRegistry.Register(Names[i], () => BuildArea(index));
            }
        }

        // The game quits: DiscordIntegration drops its client.
        public void Dispose() => EndGame();

        /// <summary>
        /// Tests later compare these names through AkSoundEngine ids, not as strings.
        /// </summary>
        private static State State(string group, string name) => new State { GroupName = group, Name = name };

        /// <summary>
        /// Area i: AreaRoot with its AreaInitializer, save point SP0 at x = 100·i, an 80×40
        /// AreaDefinition trigger and camera confiner there, and an environment with a volumable, a
        /// Wwise-state switchable, a post-process volume, a BGM state and an effect state.
        /// </summary>
        private static void BuildArea(int i)
        {
            string name = Names[i];
            // For AreaC this gives x = 200, the position J10 expects after warping there.
            var at = new Vector3(100f * i, 0f, 0f);
            var root = Node("AreaRoot");
            var bounds = Node("AreaDefinition", root.transform, at);
            bounds.layer = LayerMask.NameToLayer("AreaDefinition");
            var area = bounds.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            // An 80-wide box centred every 100 units spans 60..140 for AreaB, so the walks to x =
            // 100 and x = 120 both stay inside AreaB.
            area.size = new Vector2(80f, 40f);
            // No trigger flag here. J12 expects one such confiner per loaded area on the
            // CameraManager, offset at the area's x.
            var confiner = Node("Confiner", root.transform, at).AddComponent<BoxCollider2D>();
            confiner.size = new Vector2(80f, 40f);
            var env = Node("Environment", root.transform);
            // The active state is Place/name, the BGM state is BGM/"Bgm"+name and the environment
            // state is Env/"Env"+name; J13 and J15 assert exactly these ids.
            var environment = Add<AreaEnvironment>(env, "Volumables", new[] { env.AddComponent<EnvironmentVolumable>() },
                "switchables", new EnvironmentSwitchable[] { Add<EnvironmentSwitchableWwiseState>(env, "stActive", new[] { State("Place", name) }) },
                "stBgm", State("BGM", "Bgm" + name), "stEnvironment", State("Env", "Env" + name),
                "PPSVolume", Add<PPSVolumeController>(env, "PPVolume", env.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>()));
            // The save point is named SP0 to match StartAt's "area/SP0" saving point and the
            // savePointName the warp and move tests use.
            Add<AreaInitializer>(root, "InternalSavePoints", new[] { Node("SP0", root.transform, at) },
                "_AreaName", name, "_AreaNameCaption", "Caption" + name, "Confiners", new Collider2D[] { confiner },
                "_Environment", environment);
        }

        /// <summary>
        /// As SaveUnitLoading starts a loaded game: the MainSystem prefab instantiated, then
        /// Initialize with a save unit whose saving point is area/SP0.
        /// </summary>
        private void StartAt(string area)
        {
            var unit = SaveUnit.CreateNewSaveUnit();
            // The saving point takes the form area name, slash, save point name.
            unit.GameContext.s_PlayerInfo.SavingPoint = area + "/SP0";
            var main = Object.Instantiate(mainPrefab).GetComponent<MainSystem>();
            // One frame passes between Instantiate and Initialize, so the new instance has run its
            // Start before being initialized.
            Engine.Step();
            var initializing = main.Initialize(unit);
            // Both conditions must hold, so a test starts only once the task has finished and the
            // areas and time have settled.
            StepUntil(() => initializing.Status != UniTaskStatus.Pending && Settled);
            // A faulted or cancelled initialization fails here and not in a later assertion.
            Assert.Equal(UniTaskStatus.Succeeded, initializing.Status);
        }

        private static AreaSystem Areas => SubsystemManager.GetSystem<AreaSystem>();
        private static TimeManager Times => SubsystemManager.GetSystem<TimeManager>();

        /// <summary>
        /// Only the four area scenes are kept, sorted by name, so comparisons ignore load order and
        /// the host's own scenes.
        /// </summary>
        private static string[] Loaded => Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)
            .Where(n => Names.Contains(n)).OrderBy(n => n).ToArray();

        /// <summary>
        /// Areas ready and time running.
        /// </summary>
        private static bool Settled => !Times.IsGameSequenceFreezed &&
                                       Areas.Primary.CurrentState == AreaSystem.AreaState.Ready &&
                                       Areas.AreaEntries.All(a => !a.IsBusy) &&
                                       Areas.Optional.All(a => a.CurrentState == AreaSystem.AreaState.Ready);

        private static void WalkTo(float x)
        {
            // The player is placed directly instead of being moved by physics; area triggers pick
            // up the new position on later steps.
            Players.Yokaze.transform.position = new Vector3(x, 0f, -1.5f);
        }

        /// <summary>
        /// A failed GetState yields 0, so a group with no state never matches a real state id.
        /// </summary>
        private static uint StateOf(string group) => AkSoundEngine.GetState(group, out var id) == AKRESULT.AK_Success ? id : 0u;

        /// <summary>
        /// GetState reports an id, so the expected name is hashed with the same function before
        /// comparing.
        /// </summary>
        private static void AssertState(string group, string name) => Assert.Equal(AkSoundEngine.GetIDFromString(name), StateOf(group));

        [Fact]
        public void J09_StartLoadsTheAreaWithItsNeighboursAndWalkingIntoAnotherAreaMakesItPrimary()
        {
            StartAt("AreaA");

            Assert.Equal("AreaA", Areas.Primary.AreaName);
            // From AreaA only AreaB is a direct dependency; AreaC is two steps away and AreaD is
            // not loaded at all.
            Assert.Equal(new[] { "AreaB" }, Areas.Essential.Select(a => a.AreaName));
            Assert.Equal(new[] { "AreaC" }, Areas.Optional.Select(a => a.AreaName));
            Assert.Equal(new[] { "AreaA", "AreaB", "AreaC" }, Loaded);

            // x = 100 is AreaB's centre, inside its trigger box and outside AreaA's.
            WalkTo(100f);
            StepUntil(() => Areas.Primary.AreaName == "AreaB" && Settled);

            Assert.Equal(new[] { "AreaA", "AreaC" }, Areas.Essential.Select(a => a.AreaName));
            Assert.Equal(new[] { "AreaD" }, Areas.Optional.Select(a => a.AreaName));
            // Names is already sorted, so it equals Loaded when all four areas are loaded.
            Assert.Equal(Names, Loaded);
            NoErrors();
        }

        [Fact]
        public void J10_FieldWarpMovesThePlayerToTheSavePointOfTheOtherArea()
        {
            StartAt("AreaA");
            var warp = Add<FieldWarp>(new GameObject("Warp"), "areaName", "AreaC", "savePointName", "SP0");

            warp.Act();
            // After one step the warp has begun and the player's operations are locked.
            Engine.Step();
            Assert.True(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            // Settled alone is not enough here; the warp's last logged step, hiding the waiting
            // panel, must also have happened before the unlock and panel checks.
            StepUntil(() => Settled && Engine.LogMessages.Any(m => m.Message.EndsWith("(7/7) WaitingPanel has been hidden.")));

            Assert.Equal("AreaC", Areas.Primary.AreaName);
            Assert.Equal(new Vector3(200f, 0f, -1.5f), Players.Yokaze.transform.position);
            Assert.False(Players.CurrentPlayerSubject.PlayerOperationLocker.IsLocked);
            // Find returns null when no Panel exists, and Unity's bool conversion treats that as
            // false.
            Assert.False(GameObject.Find("Panel"));
            NoErrors();
        }

        [Fact]
        public void J11_AreaNameShowsTheReadyAreaAndATriggerNameAndDiscordGetsTheArea()
        {
            // The client is a non-public static property, so it is read through reflection.
            var client = typeof(JalneNix.DiscordIntegration.DiscordIntegration).GetProperty("Client", BindingFlags.NonPublic | BindingFlags.Static);
            StartAt("AreaA");
            var banner = Players.AreaName;
            var text = Get<Text>(banner, "areaNameText");

            // Waiting for full alpha as well as the text means the banner's fade-in has ended.
            StepUntil(() => text.text == "AreaA" && text.color.a == 1f);
            Assert.Equal("CaptionAreaA", Get<Text>(banner, "areaNameCaptionText").text);
            var activity = Get<Discord.Activity>(((Discord.Discord)client.GetValue(null)).GetActivityManager(), "activity");
            Assert.Equal("AreaA", activity.State);
            Assert.Equal("CaptionAreaA", activity.Details);

            var trigger = new GameObject("Hall");
            // At x = 10 the trigger lies inside AreaA, and the walk to x = 10 puts the player in
            // it.
            trigger.transform.position = new Vector3(10f, 0f, 0f);
            trigger.AddComponent<BoxCollider2D>().isTrigger = true;
            Add<AreaNameTrigger>(trigger, "name", "Hall", "caption", "Lower hall");
            WalkTo(10f);
            StepUntil(() => text.text == "Hall");
            NoErrors();
        }

        [Fact]
        public void J12_CameraRecentersOnThePlayerFollowsAnOverrideTargetAndKeepsTheAreasConfiners()
        {
            StartAt("AreaB");
            var cameras = SubsystemManager.GetSystem<CameraManager>();
            var tracker = Get<PlayerTracker>(cameras, "Tracker");
            var vcam = Get<Cinemachine.CinemachineVirtualCamera>(cameras, "VCam");

            // Comparing as Vector2 ignores depth, since the player is placed at z = -1.5.
            Assert.Equal((Vector2)Players.Yokaze.transform.position, (Vector2)tracker.transform.position);
            // Starting at AreaB's SP0 puts the player at (100, 0), and the virtual camera is
            // expected to be centred there.
            Assert.Equal(new Vector2(100f, 0f), (Vector2)vcam.transform.position);
            var confiners = cameras.GetComponents<BoxCollider2D>();
            // From AreaB all four areas are loaded (AreaA and AreaC essential, AreaD optional), so
            // there is one confiner per area, at offsets 0 to 300.
            Assert.Equal(new[] { 0f, 100f, 200f, 300f }, confiners.Select(c => c.offset.x).OrderBy(x => x));
            Assert.All(confiners, c => Assert.True(c.usedByComposite));

            var target = new GameObject("Target").transform;
            target.position = new Vector3(110f, 5f, 0f);
            cameras.SetOverrideTarget(target);
            // 120 frames give the tracker time to converge to within 0.01 of the override target.
            Engine.Step(120);
            Assert.True(Vector2.Distance(target.position, tracker.transform.position) < 0.01f);

            cameras.ResetOverrideTarget();
            // x = 120 is still inside AreaB (60..140), so the primary area does not change while
            // the tracker returns to the player.
            WalkTo(120f);
            Engine.Step(120);
            Assert.True(Vector2.Distance(new Vector2(120f, 0f), tracker.transform.position) < 0.01f);
            NoErrors();
        }

        [Fact]
        public void J13_EnvironmentOfThePrimaryAreaFadesInAndTheOldOneOut()
        {
            StartAt("AreaA");
            var a = Environment("AreaA");
            // Exact equality expects the fade to end at exactly 1.
            StepUntil(() => a.volume == 1f);
            Assert.Equal(1f, a.GetComponent<EnvironmentVolumable>().Volume);
            Assert.Equal(1f, a.GetComponent<PPSVolumeController>().Volume);
            AssertState("Place", "AreaA");
            AssertState("BGM", "BgmAreaA");
            AssertState("Env", "EnvAreaA");

            WalkTo(100f);
            var b = Environment("AreaB");
            // All three must hold together, so both the fade-in of AreaB and the fade-out of AreaA
            // have finished.
            StepUntil(() => Areas.Primary.AreaName == "AreaB" && b.volume == 1f && a.volume == 0f);
            Assert.Equal(0f, a.GetComponent<EnvironmentVolumable>().Volume);
            Assert.Equal(0f, a.GetComponent<PPSVolumeController>().Volume);
            AssertState("Place", "AreaB");
            AssertState("BGM", "BgmAreaB");
            AssertState("Env", "EnvAreaB");
            NoErrors();
        }

        private static AreaEnvironment Environment(string area) =>
            SceneManager.GetSceneByName(area).GetRootGameObjects()[0].GetComponentInChildren<AreaEnvironment>();

        [Fact]
        public void J14_TimeFreezesUnfreezesAndStopsForAHit()
        {
            StartAt("AreaA");
            Times.FreezeGameSequence("Test");
            Engine.Step();
            Assert.Equal(0f, Time.timeScale);
            Times.UnfreezeGameSequence("Test");
            Engine.Step();
            Assert.Equal(1f, Time.timeScale);

            // If each step advances about 1/60 s, a 0.1 s stop lasts about 6 steps; the asserted
            // range allows one step either way.
            Times.RequestStopInGameSequence(0.1f);
            int stopped = 0;
            // The loop is capped at 30 steps, so a stop that never ends fails InRange instead of
            // looping forever.
            for (; stopped < 30; stopped++)
            {
                Engine.Step();
                if (Time.timeScale != 0f) break;
            }
            Assert.InRange(stopped, 5, 7);
            Assert.Equal(1f, Time.timeScale);
            NoErrors();
        }

        [Fact]
        public void J15_EventBGMOverridesTheAreaBGMWhileItsCommandsRun()
        {
            StartAt("AreaA");
            AssertState("BGM", "BgmAreaA");
            // The nested WaitCommand lasts 1 s, and the event BGM is expected to hold only while
            // it runs.
            var command = Set(Set(new PlayBGMCommand(), "stBgm", State("BGM", "Boss")), "nestedCommands", List(Set(new WaitCommand(), "seconds", 1f)));
            var script = new EventScript { CommandList = List(command) };

            // Playback is fire-and-forget; its end is observed through CurrentContext becoming
            // null.
            _ = JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(script));
            Engine.Step();
            AssertState("BGM", "Boss");
            StepUntil(() => JalneNixEventScriptPlayer.Instance.CurrentContext == null);
            AssertState("BGM", "BgmAreaA");
            NoErrors();
        }

        [Fact]
        public void FreezeSessionsWithOwnHandlesNestAndOverlapButOneHandleIsOneFreeze()
        {
            StartAt("AreaA");
            // Different handles nest: disposing Inner leaves time frozen under Outer.
            using (new TimeManagerFreezeSession("Outer"))
            {
                using (new TimeManagerFreezeSession("Inner"))
                {
                }

                Engine.Step();
                Assert.Equal(0f, Time.timeScale);
            }

            Engine.Step();
            Assert.Equal(1f, Time.timeScale);

            // Overlapping sessions with different handles keep time frozen until both are
            // disposed, whatever the disposal order.
            var first = new TimeManagerFreezeSession("First");
            var second = new TimeManagerFreezeSession("Second");
            first.Dispose();
            Assert.True(Times.IsGameSequenceFreezed);
            second.Dispose();
            Assert.False(Times.IsGameSequenceFreezed);

            // A second session with the same handle counts as the same freeze, so disposing it
            // unfreezes time while shared is still undisposed.
            var shared = new TimeManagerFreezeSession("Shared");
            using (new TimeManagerFreezeSession("Shared"))
            {
            }

            Assert.False(Times.IsGameSequenceFreezed);
            shared.Dispose();

            // A hit-stop does not run down while frozen.
            Times.RequestStopInGameSequence(0.1f);
            // The 30 frozen frames do not use up the stop. At about 1/60 s per step, 3 steps stay
            // under 0.1 s, so time scale remains 0.
            using (new TimeManagerFreezeSession("Hold")) Engine.Step(30);
            Engine.Step(3);
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void MovingAwayUnloadsAreasOutsideTheLayoutDependenciesAndMovingBackLoadsThemAgain()
        {
            StartAt("AreaA");
            var cameras = SubsystemManager.GetSystem<CameraManager>();
            var move = Set(new MoveAreaCommand(), "areaName", "AreaD");

            _ = JalneNixEventScriptPlayer.Instance.PlayAsync(new JalneNixEventPlayingOption(new EventScript { CommandList = List(move) }));
            StepUntil(() => JalneNixEventScriptPlayer.Instance.CurrentContext == null && Settled);

            Assert.Equal("AreaD", Areas.Primary.AreaName);
            // From AreaD, AreaC is the direct dependency and AreaB is two steps away, so AreaA is
            // unloaded.
            Assert.Equal(new[] { "AreaC" }, Areas.Essential.Select(a => a.AreaName));
            Assert.Equal(new[] { "AreaB" }, Areas.Optional.Select(a => a.AreaName));
            Assert.Equal(new[] { "AreaB", "AreaC", "AreaD" }, Loaded);
            Assert.Equal(AreaSystem.AreaState.Unloaded, Areas.AreaEntries.Single(a => a.AreaName == "AreaA").CurrentState);
            // The confiners follow the loaded areas: AreaA's, at offset 0, is gone.
            Assert.Equal(new[] { 100f, 200f, 300f }, cameras.GetComponents<BoxCollider2D>().Select(c => c.offset.x).OrderBy(x => x));

            // Moving back uses MainSystem directly and not an event command; AreaA's scene has to
            // be loaded again.
            var moving = MainSystem.Instance.MovePlayerToArea("AreaA", "SP0");
            StepUntil(() => moving.Status != UniTaskStatus.Pending && Settled);
            Assert.Equal("AreaA", Areas.Primary.AreaName);
            Assert.Equal(new[] { "AreaA", "AreaB", "AreaC" }, Loaded);
            Assert.Equal(new[] { 0f, 100f, 200f }, cameras.GetComponents<BoxCollider2D>().Select(c => c.offset.x).OrderBy(x => x));
            NoErrors();
        }

        [Fact]
        public void ANewPrimaryAreaWaitsForTheCancelledBackgroundPreparationOfThePreviousOne()
        {
            StartAt("AreaA");
            // The two calls are made with no step between them; the second one has to wait for the
            // first one's cancelled preparation, and it logs that at once.
            Areas.SetPrimaryArea("AreaB").Forget();
            Areas.SetPrimaryArea("AreaD").Forget();
            Assert.Contains(Engine.LogMessages, m => m.Message.EndsWith("Waiting for the cancellation of previous loading task."));
            StepUntil(() => Areas.Primary.AreaName == "AreaD" && Settled);

            // The loaded set is AreaD's neighbourhood only, so AreaA is not loaded.
            Assert.Equal(new[] { "AreaB", "AreaC", "AreaD" }, Loaded);
            NoErrors();
        }

        [Fact]
        public void BGMFallsBackToTheAreaLayerWhenTheEventBGMEndsAndASourceReplaysWhenReenabled()
        {
            StartAt("AreaA");
            var bgm = SubsystemManager.GetSystem<BGMSystem>();
            // The event layer overrides the area layer's BGM state while it is set.
            bgm.SetBGM<EventBGMLayer>(State("BGM", "Boss"));
            AssertState("BGM", "Boss");

            // Stopping all sounds on the BGM object ends the event BGM; after a step the state
            // falls back to the area's BgmAreaA.
            AkSoundEngine.StopAll(bgm.gameObject);
            Engine.Step();
            AssertState("BGM", "BgmAreaA");

            var node = new GameObject("Source");
            var source = Add<WwiseBGMSource>(node, "playOnStart", true);
            // The play event is set before the first step, so playOnStart plays it.
            Set(Get<WwiseBGMState>(source, "state"), "evPlay", new AK.Wwise.Event { Name = "Play_Title" });
            Engine.Step();
            Assert.True(source.IsPlaying);
            // Disabling stops the source, and re-enabling replays it because it was playing.
            node.SetActive(false);
            Assert.False(source.IsPlaying);
            node.SetActive(true);
            Assert.True(source.IsPlaying);
            // After an explicit Stop, disabling and re-enabling do not start it again.
            source.Stop();
            node.SetActive(false);
            node.SetActive(true);
            Assert.False(source.IsPlaying);
        }
    }
}
