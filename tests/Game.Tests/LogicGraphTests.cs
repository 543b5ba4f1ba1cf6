/*
 * Builds logic graph assets in code and runs them under a LogicGraphHost to check gate outputs,
 * toggle edges, restoration of saved state, triggers and group locking. In and Out create Source
 * and Target components and register their GameObjects by name in the scene dictionary. Nodes
 * reach those objects only through ExposedReference names, which Host copies into the host at
 * creation, so every name must be registered before Host is called. Edges join ports chosen by
 * index, and Link returns the downstream node so that chains can be nested. Each test steps Engine
 * and then reads the (value, restoration) pairs each Target received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LogicGraphs;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class LogicGraphTests
    {
        /// <summary>
        /// Graph-side input: the graph reads the public Value when it fetches state, so a test sets
        /// Value and then steps Engine to change an input.
        /// </summary>
        public class Source : MonoBehaviour, ILogicGraphInputSource
        {
            public bool Value;

            public bool FetchLogicState() => Value;
        }

        /// <summary>
        /// Records every ApplyLogicState call in order, with its restoration flag, so tests can
        /// tell the host's first restoration pass apart from live updates.
        /// </summary>
        public class Target : MonoBehaviour, ILogicGraphOutputTarget
        {
            public readonly List<(bool Value, bool Restoration)> Received = new List<(bool, bool)>();
            /// <summary>
            /// Nothing here calls Fire directly; it is reached through the event built by Calls
            /// with the method name "Fire".
            /// </summary>
            public int Fired;

            /// <summary>
            /// Enumerable.Last throws on an empty list, so asserting on Last also proves that at
            /// least one value was applied.
            /// </summary>
            public bool Last => Received.Last().Value;

            public void ApplyLogicState(bool value, bool isStateRestoration) => Received.Add((value, isStateRestoration));

            private void Fire() => Fired++;
        }

        // Scene objects by exposed name; the host resolves them.
        private readonly Dictionary<string, Object> scene = new Dictionary<string, Object>();

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset and the empty scene dictionary
        /// give every test fresh state.
        /// </summary>
        public LogicGraphTests() => Engine.Reset();

        /// <summary>
        /// The reference carries only a name; it resolves to an object only after Host passes the
        /// matching pair to SetReferenceValue.
        /// </summary>
        private static ExposedReference<T> Ref<T>(string name) where T : Object =>
            new ExposedReference<T> { exposedName = new PropertyName(name) };

        /// <summary>
        /// Registers the GameObject, not the component, because SceneInput and SceneOutput refer to
        /// GameObjects.
        /// </summary>
        private Source In(string name, bool value = false)
        {
            var s = new GameObject(name).AddComponent<Source>();
            s.Value = value;
            scene[name] = s.gameObject;
            return s;
        }

        private Target Out(string name)
        {
            var t = new GameObject(name).AddComponent<Target>();
            scene[name] = t.gameObject;
            return t;
        }

        /// <summary>
        /// Sets a fresh edges list on the graph so that Link can append to Graph.Edges.
        /// </summary>
        private static LogicGraphAsset NewAsset()
        {
            var asset = ScriptableObject.CreateInstance<LogicGraphAsset>();
            TestUtil.Set(asset.Graph, "edges", new List<LogicGraphEdge>());
            return asset;
        }

        /// <summary>
        /// Each (field, value) pair is written by name into the new node's serialized fields before
        /// the node joins the graph.
        /// </summary>
        private static T Add<T>(LogicGraphAsset asset, params (string Field, object Value)[] fields) where T : LogicGraphNode, new()
        {
            var node = new T();
            foreach (var (field, value) in fields) TestUtil.Set(node, field, value);
            asset.Graph.Nodes.Add(node);
            return node;
        }

        private static SceneInput AddInput(LogicGraphAsset asset, string name) =>
            Add<SceneInput>(asset, ("source", Ref<GameObject>(name)));

        /// <summary>
        /// Link returns its downstream node, so this returns the SceneOutput, which is fed on its
        /// port 0 from the given port of from.
        /// </summary>
        private static SceneOutput AddOutput(LogicGraphAsset asset, string name, LogicGraphNode from, int port) =>
            Link(asset, from, port, Add<SceneOutput>(asset, ("target", Ref<GameObject>(name))), 0);

        /// <summary>
        /// Adds an edge from one node's port to another's; returns the downstream node.
        /// </summary>
        private static T Link<T>(LogicGraphAsset asset, LogicGraphNode from, int fromPort, T to, int toPort) where T : LogicGraphNode
        {
            // Ports are picked by position and ElementAt throws past the end. In these tests a
            // gate takes input on port 0 and gives output on port 1, while a Toggle takes inputs
            // on ports 0 and 1 and gives output on port 2. For example, Link(asset, orNode, 1,
            // invert, 0) feeds the Or result into Invert.
            var edge = new LogicGraphEdge();
            TestUtil.Set(edge, "portIdFrom", from.Ports.ElementAt(fromPort).PortId);
            TestUtil.Set(edge, "portIdTo", to.Ports.ElementAt(toPort).PortId);
            asset.Graph.Edges.Add(edge);
            return to;
        }

        /// <summary>
        /// Builds an event with one persistent call. It reads the private calls list, creates an
        /// element of the list's generic type, and sets its target name and method name.
        /// </summary>
        private static ExposedUnityEvent Calls(string targetName, string method)
        {
            var e = new ExposedUnityEvent();
            var list = global::Host.GameScenes.Get<IList>(e, "calls");
            // Passing true to CreateInstance allows a non-public parameterless constructor.
            var call = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
            TestUtil.Set(call, "target", Ref<Object>(targetName));
            TestUtil.Set(call, "methodName", method);
            list.Add(call);
            return e;
        }

        /// <summary>
        /// groupByAsset picks the GraphAsset state group, which the tests show excludes a second
        /// host on the same asset. ThisComponent lets hosts run side by side.
        /// </summary>
        private LogicGraphHost Host(LogicGraphAsset asset, bool groupByAsset = true)
        {
            var host = new GameObject("Host").AddComponent<LogicGraphHost>();
            TestUtil.Set(host, "graphAsset", asset);
            TestUtil.Set(host, "stateGroupType", groupByAsset ? LogicGraphHost.StateGroupType.GraphAsset : LogicGraphHost.StateGroupType.ThisComponent);
            // Copies the dictionary as it is now, so a later change to scene affects only hosts
            // created after it.
            foreach (var pair in scene) host.SetReferenceValue(new PropertyName(pair.Key), pair.Value);
            return host;
        }

        [Fact]
        public void J41_HostRunsGraphSavesRestoresTriggersAndLocksGroup()
        {
            var a = In("a");
            var b = In("b");
            var and = Out("and");
            var nor = Out("nor");
            var latch = Out("latch");
            var fire = Out("fire");
            scene["fireTarget"] = fire;

            var asset = NewAsset();
            var inA = AddInput(asset, "a");
            var inB = AddInput(asset, "b");
            // Both inputs go into the And node's port 0, and the Or below is wired the same way.
            var andNode = Link(asset, inB, 0, Link(asset, inA, 0, Add<And>(asset), 0), 0);
            var orNode = Link(asset, inB, 0, Link(asset, inA, 0, Add<Or>(asset), 0), 0);
            // Inverting the Or output makes a NOR of a and b.
            var invert = Link(asset, orNode, 1, Add<Invert>(asset), 0);
            // Only the activate port is fed, and saveState keeps the latch for a later host on the
            // same group.
            var toggle = Link(asset, inA, 0, Add<Toggle>(asset, ("saveState", true)), 0);
            AddOutput(asset, "and", andNode, 1);
            AddOutput(asset, "nor", invert, 1);
            AddOutput(asset, "latch", toggle, 2);
            // The Trigger watches the And output; Fired counts its rising edges.
            Link(asset, andNode, 1, Add<Trigger>(asset, ("onTriggered", Calls("fireTarget", "Fire"))), 0);

            var host = Host(asset);
            Engine.Step();
            // The first pass is a restoration (value, true), followed by a live pass (value,
            // false).
            Assert.Equal(new[] { (false, true), (false, false) }, and.Received);
            Assert.True(nor.Last);
            Assert.False(latch.Last);

            // a rises: And stays false, NOR falls, and the Toggle's activate rise sets the latch.
            a.Value = true;
            Engine.Step();
            Assert.False(and.Last);
            Assert.False(nor.Last);
            Assert.True(latch.Last);

            b.Value = true;
            // Two steps let the And rise reach the Trigger, which fires once.
            Engine.Step(2);
            Assert.True(and.Last);
            Assert.Equal(1, fire.Fired);

            a.Value = false;
            // On a's fall the latch holds; a's next rise makes the And output rise again, so it
            // fires a second time.
            Engine.Step();
            Assert.True(latch.Last);
            a.Value = true;
            Engine.Step();
            Assert.Equal(2, fire.Fired);

            // A second host on the same asset group is refused while the first runs.
            var other = Out("other");
            // Rebinds "latch" before the second host so its output would land on other; an empty
            // list shows the host never ran.
            scene["latch"] = other.gameObject;
            Host(asset);
            Engine.Step();
            Assert.Empty(other.Received);

            // Once the first host is gone, a new runner starts from the stored latch.
            Object.Destroy(host.gameObject);
            a.Value = false;
            // Object.Destroy takes effect after the frame, so this step releases the group before
            // the next host starts.
            Engine.Step();
            var restored = Out("restored");
            scene["latch"] = restored.gameObject;
            Host(asset);
            Engine.Step();
            // The new host first restores the stored true, then keeps true on the live pass even
            // though a is now false.
            Assert.Equal(new[] { (true, true), (true, false) }, restored.Received);
        }

        [Fact]
        public void GatesWithoutLinksAndWithOneLink()
        {
            In("on", true);
            foreach (var name in new[] { "and0", "or0", "invert0", "and1", "invert1" }) Out(name);
            var asset = NewAsset();
            var on = AddInput(asset, "on");
            AddOutput(asset, "and0", Add<And>(asset), 1);
            AddOutput(asset, "or0", Add<Or>(asset), 1);
            AddOutput(asset, "invert0", Add<Invert>(asset), 1);
            AddOutput(asset, "and1", Link(asset, on, 0, Add<And>(asset), 0), 1);
            AddOutput(asset, "invert1", Link(asset, on, 0, Add<Invert>(asset), 0), 1);
            Out("unlinked");
            Add<SceneOutput>(asset, ("target", Ref<GameObject>("unlinked")));
            Host(asset);
            Engine.Step();

            // Unlinked And and Or read false, while unlinked Invert reads true. An And with one
            // high input is true and its Invert is false. A SceneOutput with no edge receives
            // false.
            Assert.Equal(new[] { false, false, true, true, false, false },
                new[] { "and0", "or0", "invert0", "and1", "invert1", "unlinked" }.Select(n => ((GameObject)scene[n]).GetComponent<Target>().Last));
        }

        [Theory]
        // Each step sets (activate, deactivate); the latch value after that pass is expected.
        [InlineData(true, false, "10 10 11 00 10 00 11", "1 1 0 0 1 1 0")]
        [InlineData(false, true, "10 00 01 00 10 00", "0 1 1 0 0 1")]
        [InlineData(true, true, "10 00 01 00", "1 1 0 0")]
        public void ToggleRespondsToEdges(bool rise, bool fall, string inputs, string expected)
        {
            var activate = In("activate");
            var deactivate = In("deactivate");
            var latch = Out("latch");
            var asset = NewAsset();
            var toggle = Add<Toggle>(asset, ("respondToRise", rise), ("respondToFall", fall));
            Link(asset, AddInput(asset, "activate"), 0, toggle, 0);
            Link(asset, AddInput(asset, "deactivate"), 0, toggle, 1);
            AddOutput(asset, "latch", toggle, 2);
            Host(asset);

            // Trace for the (false, true) row: on "10" activate rises, which is ignored, so the
            // latch stays 0. On "00" activate falls and sets the latch to 1. On "01" deactivate
            // rises, which is ignored, so it stays 1. On "00" deactivate falls and clears it to 0.
            var values = new List<bool>();
            foreach (var step in inputs.Split(' '))
            {
                // The first character is the activate input and the second is the deactivate
                // input.
                activate.Value = step[0] == '1';
                deactivate.Value = step[1] == '1';
                Engine.Step();
                values.Add(latch.Last);
            }

            Assert.Equal(expected.Split(' ').Select(v => v == "1"), values);
        }

        [Fact]
        public void RestorationPassKeepsSavedStatesAndDefaults()
        {
            var input = In("input", true);
            foreach (var name in new[] { "saved", "unsaved", "held" }) Out(name);
            var asset = NewAsset();
            var inNode = AddInput(asset, "input");
            AddOutput(asset, "saved", Link(asset, inNode, 0, Add<SaveState>(asset), 0), 1);
            AddOutput(asset, "unsaved", Link(asset, inNode, 0, Add<Toggle>(asset), 0), 2);
            AddOutput(asset, "held", Add<SaveState>(asset, ("defaultValue", true)), 1);
            var host = Host(asset);
            Engine.Step();
            // The first run stores the SaveState input as true. The step after Destroy releases
            // the group before input is set to false.
            Object.Destroy(host.gameObject);
            Engine.Step();
            input.Value = false;

            var saved = Out("saved");
            var unsaved = Out("unsaved");
            var held = Out("held");
            Host(asset);
            Engine.Step(2);

            // SaveState restores the stored input before following the live one; a Toggle without
            // saveState starts from its default; an unlinked SaveState keeps its value.
            Assert.Equal(new[] { (true, true), (false, false), (false, false) }, saved.Received);
            Assert.Equal((false, true), unsaved.Received[0]);
            Assert.Equal(new[] { true, true, true }, held.Received.Select(r => r.Value));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void TriggerOnStartupFiresForInputAlreadyHigh(bool onStartup, int fired)
        {
            In("input", true);
            var target = Out("target");
            scene["fireTarget"] = target;
            var asset = NewAsset();
            var trigger = Add<Trigger>(asset, ("triggerOnStartup", onStartup), ("onTriggered", Calls("fireTarget", "Fire")));
            Link(asset, AddInput(asset, "input"), 0, trigger, 0);
            Host(asset);
            // With the input already high on the first pass there is no rising edge, so only
            // triggerOnStartup makes it fire.
            Engine.Step(3);

            Assert.Equal(fired, target.Fired);
        }

        [Fact]
        public void GroupLockIsSharedAcrossLockersPerStoreAndGroup()
        {
            var store = new StandardStateStore();
            var first = new StateStoreGroupLocker();
            var second = new StateStoreGroupLocker();

            // Lock returns true only for a lock it obtained. A second locker is refused for the
            // same store and group, but a different group or a different store instance is free.
            Assert.True(first.Lock(store, "g"));
            Assert.False(second.Lock(store, "g"));
            Assert.True(second.Lock(store, "h"));
            Assert.True(second.Lock(StandardStateStore.Instance, "g"));
            // After Unlock the group can be taken by another locker. The later unlocks release the
            // remaining groups.
            first.Unlock(store, "g");
            Assert.True(second.Lock(store, "g"));
            second.Unlock(store, "g");
            second.Unlock(store, "h");
            second.Unlock(StandardStateStore.Instance, "g");

            // Hosts grouped by their own component run the same asset side by side.
            Out("t");
            var asset = NewAsset();
            AddOutput(asset, "t", Add<Invert>(asset), 1);
            Host(asset, false);
            Host(asset, false);
            Engine.Step();
            // Both hosts resolve "t" to the same Target, and each sends a restoration pass and a
            // live pass, giving 2 × 2 = 4 entries.
            Assert.Equal(4, ((GameObject)scene["t"]).GetComponent<Target>().Received.Count);
        }
    }
}
