/*
 * Drives the game's foes, bosses, switches, circuits, lifts, elevators, turrets and logic-graph
 * door rooms through xUnit tests. Each test builds its objects in code with small helpers, steps
 * the engine a set number of frames or until a condition holds, and then checks positions,
 * velocities, HP, saved flags and counts of spawned clones. Each test instance starts a fresh game
 * in its constructor and ends it in Dispose, which also fails the test if any exception was
 * logged. Most tests pass NewGame a builder that returns the components it made. The save round
 * trip instead registers its own save unit through UseSave and initializes each graph host by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Host;
using Ixrolor;
using JalneNix;
using JalneNix.Circuit;
using JalneNix.Entities;
using JalneNix.Interaction;
using JalneNix.Ixrolor;
using JalneNix.LogicGraphs;
using JalneNix.MainSystems.Save;
using JalneNix.Objects;
using JalneNix.Operation;
using JalneNix.Wwise;
using LogicGraphs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.VFX;
using Xunit;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // J21-J26 placed in the first area of a started game and driven frame by frame. No dynamics: only MovePosition moves.
    public class FoesTests : IDisposable
    {
        // A door or a cue, driven through its interfaces.
        public class Probe : MonoBehaviour, IActable, ILogicObjectEventHandler
        {
            /// <summary>
            /// Counts Act calls, so a test can check that a one-shot zone acted exactly once across
            /// repeated entries.
            /// </summary>
            public int Acts;
            /// <summary>
            /// Backs TriggerOnRestore; the restore test sets it on one of two probes to tell which
            /// one is told about a state loaded from the save.
            /// </summary>
            public bool Restore;
            /// <summary>
            /// Each OnStateChanged value in arrival order; an empty list means the probe was sent
            /// no cue at all.
            /// </summary>
            public readonly List<bool> Heard = new List<bool>();
            public ActionInfo ActionInfo => null;
            public bool TriggerOnRestore => Restore;
            public void Act() => Acts++;
            public void OnStateChanged(bool isActive) => Heard.Add(isActive);
        }

        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own fresh game here
        /// and its own Dispose.
        /// </summary>
        public FoesTests()
        {
            FreshGame();
        }

        public void Dispose()
        {
            // Exceptions are gathered before EndGame and asserted only after it, so teardown still
            // runs when the check fails, and an exception logged mid-test fails the test even if
            // its own asserts passed.
            var thrown = Engine.LogMessages.Where(m => m.Type == LogType.Exception).Select(m => m.Message).ToList();
            EndGame();
            Assert.Empty(thrown);
        }

        /// <summary>
        /// A root node at z 0; x and y default to the origin.
        /// </summary>
        private static GameObject Node(string name, float x = 0f, float y = 0f) => GameScenes.Node(name, null, new Vector3(x, y, 0f));

        private static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f) =>
            GameScenes.Node(name, parent.transform, new Vector3(x, y, 0f));

        // A holder kept inactive, so what lies under it stays a prefab.
        private static GameObject Holder()
        {
            var holder = Node("Prefabs");
            holder.SetActive(false);
            return holder;
        }

        /// <summary>
        /// Only x and y change; z is kept.
        /// </summary>
        private static void MoveTo(GameObject go, float x, float y) => go.transform.position = new Vector3(x, y, go.transform.position.z);

        /// <summary>
        /// The value field is given through Set, and the result is read back as object and cast;
        /// the saved keys checked later, such as "as/IsActive", begin with this value.
        /// </summary>
        private static ObjectId Id(string value) => (ObjectId)Set<object>(new ObjectId(), "value", value);

        private static GameContext Context => Saves.GameContext;

        /// <summary>
        /// Read anew on each use, so a test stores it before a hit and compares it afterwards.
        /// </summary>
        private static int HP => Context.s_PlayerInfo.PlayerHP;

        /// <summary>
        /// A fresh power-1 attack from the Friend side on every read; the Beta test shows an
        /// Enemy-side attack refused where this one counts.
        /// </summary>
        private static Attack FriendHit => new Attack { Power = 1f, OwnerEntityType = EntityType.Friend };

        private static LayerMask GroundMask => LayerMask.GetMask("Ground");

        // The scene's bodies (Default) and the player's (Physical).
        private static LayerMask Solid => LayerMask.GetMask("Default", "Physical");

        /// <summary>
        /// Unity names instantiated copies with a "(Clone)" suffix, so this counts spawned copies
        /// such as soul tips, while the prefab itself, lacking the suffix, is skipped.
        /// </summary>
        private static int Count(string prefab) => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(prefab + "(Clone)"));

        // A SaveSystem holding unit, registered alone as MainSystem registers it.
        private static void UseSave(SaveUnit unit)
        {
            // Any running set of systems is disposed first, so the save system below is the one
            // initialized, whether or not a game was started.
            if (SubsystemManager.IsInitialized) SubsystemManager.DisposeSystems();
            var save = new SaveSystem(null);
            // The unit is set before registration and initialization; the restore test then reads
            // Context and expects it to come from the unit given here.
            save.SetSaveUnit(unit);
            save.RegisterSystem();
            SubsystemManager.InitializeSystems();
        }

        // The body, at (4, -2).
        private static GameObject Player() => Players.Yokaze.gameObject;

        // V: out of the body as the ghost.
        private static PlayerSubject Liberate()
        {
            // Three steps let the keypress take effect before the state is checked, so a failed
            // switch to the ghost stops the test here instead of at a later possession.
            StandInKeyboard.Press(KeyCode.V);
            Engine.Step(3);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultGhost, Players.CurrentPlayerSubject.PlayerOperationState);
            return Players.CurrentPlayerSubject;
        }

        // A unit box with a foot point; at y -5 it stands on the Floor.
        private static GameObject Body(string name, float x, float y = -5f)
        {
            // With the unit collider and the foot half a unit down, a body at y -5 has its bottom
            // and foot at -5.5, the Floor's top.
            var go = Node(name, x, y);
            Add<Rigidbody2D>(go);
            Add<BoxCollider2D>(go);
            Add<SpriteRenderer>(go);
            Child(go, "Foot", 0f, -0.5f);
            return go;
        }

        // Top at y -5.5.
        private static void Floor()
        {
            // The 40 by 1 box centred at y -6 spans x -20 to 20 and y -6.5 to -5.5; the Alpha test
            // moves its walker to 19.8, just short of that right end.
            var ground = Node("Ground", 0f, -6f);
            ground.layer = LayerMask.NameToLayer("Ground");
            Add<BoxCollider2D>(ground).size = new Vector2(40f, 1f);
        }

        private static Laser Beam(GameObject parent)
        {
            var go = Child(parent, "Laser");
            // The beam body is kinematic and its edge is a trigger, so it reports overlaps without
            // being pushed by what it touches.
            var body = Add<Rigidbody2D>(go);
            body.isKinematic = true;
            Add<EdgeCollider2D>(go).isTrigger = true;
            var hit = Child(go, "LaserHit");
            Add<ParticleSystem>(hit);
            // Add is given the component's field names paired with values; here the line renderer,
            // body, hit child and audio source are handed to the Laser.
            return Add<Laser>(go, "_LineRenderer", Add<LineRenderer>(go), "_Rigidbody2D", body, "_LaserHit", hit,
                "LaserSoundSource", Add<AudioSource>(go));
        }

        private static LaserIrradiator Turret(GameObject node, params object[] fields)
        {
            var pivot = Child(node, "Pivot");
            // The defaults are set first and the caller's pairs applied after by Set, so overrides
            // such as CoolTime or Possessable win. A ChargeTime of 0.5 is the half second J25
            // waits before the hit.
            return Set(Add<LaserIrradiator>(node, "_Laser", Beam(node), "TargetLayer", Solid, "pointingLaserPivot", pivot.transform,
                "pointingLaser", Add<ParticleSystem>(Child(pivot, "Pointer")), "PointingSoundSource", Add<AudioSource>(node),
                "pointingSound", Add<WwiseBGMSource>(node), "ChargeTime", 0.5f), fields);
        }

        private static LaserBeamer Beamer(GameObject node)
        {
            var pointer = Child(node, "Pointer");
            var body = Child(node, "Body");
            // The same kinematic trigger body as in Beam; J22 checks that this edge collider is
            // disabled again once the beam is done.
            Add<Rigidbody2D>(body).isKinematic = true;
            Add<EdgeCollider2D>(body).isTrigger = true;
            return Add<LaserBeamer>(node, "laserPointer", Add<LaserPointer>(pointer, "lineRenderer", Add<LineRenderer>(pointer)),
                "laserBody", Add<LaserBody>(body, "lineRenderer", Add<LineRenderer>(body), "edgeCollider2D", body.GetComponent<EdgeCollider2D>(),
                    "enemyMaterial", new Material(Shader.Find("Laser"))));
        }

        private static EventScriptAsset Script(EventCommand command)
        {
            // Each script holds a single command.
            var asset = ScriptableObject.CreateInstance<EventScriptAsset>();
            asset.Script.CommandList.Add(command);
            return asset;
        }

        // A menu choice: runs the host's action from the temporary variables.
        private static EventScriptAsset Choose(string action) => Script(Set(new ExecuteActionInTemporaryVariableStoreCommand(), "key", action));

        private static GameObject CarPrefab()
        {
            // The car sits under an inactive holder, so it stays a template, and both floors of a
            // shaft are handed the same car.
            var car = Child(Holder(), "Car");
            Add<Elevator>(car, "rigidbody2D", Add<Rigidbody2D>(car), "doorColliders", new Collider2D[] { Add<BoxCollider2D>(Child(car, "Door")) },
                "floorCollider", Add<BoxCollider2D>(car), "audioSource", Add<AudioSource>(car), "moveSound", Add<WwiseBGMSource>(car));
            return car;
        }

        // Floor index of shaft "S" at (-20, 10 * index), enabled once set up, as a scene loads.
        private static T Stop<T>(int index, GameObject car, params object[] fields) where T : ElevatorHost
        {
            // Floor 1 lands at y 10, the height the elevator tests expect on arrival there.
            var go = Node("Floor" + index, -20f, index * 10f);
            // Unity runs Awake and OnEnable of components added to an inactive object only once it
            // is activated, so the host first sees its fields after all of them are set.
            go.SetActive(false);
            // Floor 0's move menu runs action_Up and any higher floor's runs action_Down; each
            // floor's call menu runs action_Call.
            var host = Add<T>(go, "shaftName", "S", "index", index, "elevatorPrefab", car, "autoCall", false,
                "platformColliders", new Collider2D[] { Add<BoxCollider2D>(go) },
                "moveEventScript", Choose(index == 0 ? "action_Up" : "action_Down"), "callEventScript", Choose("action_Call"));
            // Extra fields, such as the fuse phase of ElevatorHostURuins, are applied before
            // activation for the same reason.
            Set(host, fields);
            go.SetActive(true);
            return host;
        }

        [Fact]
        public void J21_PatrolSoulWalksTheAlphaThatDiesIntoTipsAndThePossessedAmourphouseSlamsTheBeta()
        {
            EntityAmorphousAlpha alpha = null;
            EntityAmourphouseAlpha slammer = null;
            EntityAmorphousBeta beta = null;
            NewGame(() =>
            {
                Floor();
                // At x 10 on the Floor, with ground on both sides for the walk.
                var go = Body("Alpha", 10f);
                // SoulTipCount 3 is the number of SoulTip clones counted after the Alpha dies; the
                // tip prefab is taken from the spawner instance.
                alpha = Add<EntityAmorphousAlpha>(go, "_SpriteRenderer", go.GetComponent<SpriteRenderer>(), "FootPosition", go.transform.Find("Foot"),
                    "GroundLayer", GroundMask, "SoulTipCount", 3, "SoulTip", Get<GameObject>(InteractionEffectSpawner.Instance, "soulTipPrefab"),
                    "RandomSoundSource", Add<AudioSource>(go), "dropAttackEffect", Add<ParticleSystem>(go));
                go = Body("Amourphouse", -12f);
                slammer = Add<EntityAmourphouseAlpha>(go, "_SpriteRenderer", go.GetComponent<SpriteRenderer>(), "FootPosition", go.transform.Find("Foot"),
                    "DropAttackTarget", Solid, "RandomSoundSource", Add<AudioSource>(go), "DropAttackEffect", Add<VisualEffect>(go));
                // The same x as the Amourphouse and at the Floor's top, so the slam from above
                // lands on it.
                var betaNode = Node("Beta", -12f, -5.5f);
                Add<BoxCollider2D>(betaNode).size = new Vector2(0.4f, 0.2f);
                beta = Add<EntityAmorphousBeta>(betaNode);
                // Without a drop attack, its button is left unset.
                return new Component[] { alpha, slammer, beta, Add<StandardEnemySoul>(Node("AlphaSoul"), "_DefaultBody", alpha,
                    "GroundLayerMask", GroundMask, "SpeedMultiplier", 1f) };
            });

            // The Alpha walks right at 1.5 units/s (a velocity); past the floor's end it turns.
            var body = alpha.GetComponent<Rigidbody2D>();
            // After five steps the velocity is already exactly 1.5, as the equality shows.
            Engine.Step(5);
            Assert.Equal(1.5f, body.velocity.x);
            // Placed at 19.8, near the Floor's right end at 20; two steps later the velocity's
            // sign has flipped.
            MoveTo(alpha.gameObject, 19.8f, -5f);
            Engine.Step(2);
            Assert.Equal(-1.5f, body.velocity.x);

            // Five player hits destroy it, leaving its three soul tips.
            var player = Player();
            // Each hit must be accepted; after the fifth, the next step finds it destroyed.
            for (int i = 0; i < 5; i++) Assert.True(alpha.Attack(new Attack { Owner = player, Power = 1f, OwnerEntityType = EntityType.Friend }));
            Engine.Step();
            // A destroyed Unity object compares false, which is what Assert.False on the component
            // reference checks.
            Assert.False(alpha);
            Assert.Equal(3, Count("SoulTip"));

            // Possessed, the Amourphouse slams down (Act1) onto the Beta below.
            var subject = Liberate();
            // With the ghost out, Act is the possession, and CurrentSoul then is the subject
            // returned by Liberate.
            slammer.Act();
            Assert.Same(subject, slammer.CurrentSoul);
            // X triggers the slam; three steps cover the press and the landing.
            StandInKeyboard.Press(KeyCode.X);
            Engine.Step(3);
            Assert.Equal(4f, beta.HP);

            // Enemy hits do nothing to the Beta; four friendly ones destroy it.
            Assert.False(beta.Attack(new Attack { Power = 1f, OwnerEntityType = EntityType.Enemy }));
            // The Enemy-side attack was refused and HP stays at 4, so exactly four FriendHit calls
            // are needed.
            for (int i = 0; i < 4; i++) beta.Attack(FriendHit);
            Engine.Step();
            Assert.False(beta);
        }

        /// <summary>
        /// The player stands at x 4. The Epsilon at x 20 is 16 away, inside its soul's 20-unit
        /// reach, while the idle one at x 60 is 56 away.
        /// </summary>
        [Fact]
        public void J21_EpsilonAndMuSoulsCloseOnThePlayerAndTheirBlastsHurtIt()
        {
            AmorphousEpsilon epsilon = null, idle = null;
            AmorphousMu mu = null;
            NewGame(() =>
            {
                // Out of its soul's 20-unit reach of the player.
                var far = Body("IdleEpsilon", 60f, -2f);
                idle = Add<AmorphousEpsilon>(far, "rigidbody2D", far.GetComponent<Rigidbody2D>(), "spriteRenderer", far.GetComponent<SpriteRenderer>(),
                    "footPosition", far.transform.Find("Foot"), "involvedLayer", Solid, "horizontalSpeed", 3f, "movementForce", 10f);
                var go = Body("Epsilon", 20f, -2f);
                epsilon = Add<AmorphousEpsilon>(go, "rigidbody2D", go.GetComponent<Rigidbody2D>(), "spriteRenderer", go.GetComponent<SpriteRenderer>(),
                    "footPosition", go.transform.Find("Foot"), "involvedLayer", Solid, "horizontalSpeed", 3f, "movementForce", 10f);
                go = Body("Mu", 14f, 8f);
                mu = Add<AmorphousMu>(go, "rigidbody2D", go.GetComponent<Rigidbody2D>(), "spriteRenderer", go.GetComponent<SpriteRenderer>(),
                    "involvedLayer", Solid, "accelForce", 5f, "maxAngularVelocity", 0.1f);
                // Each Epsilon soul starts on its body's spot, and both use Solid as playerLayer,
                // which takes in the player's Physical layer.
                return new Component[] { epsilon, mu, Add<AmorphousMuSoul>(Node("MuSoul"), "defaultBody", mu),
                    Add<AmorphousEpsilonSoul>(Node("EpsilonSoul", 20f, -2f), "defaultBody", epsilon, "playerLayer", Solid, "maxLifeTime", 60f),
                    idle, Add<AmorphousEpsilonSoul>(Node("IdleSoul", 60f, -2f), "defaultBody", idle, "playerLayer", Solid, "maxLifeTime", 60f) };
            });

            // Epsilon pushes toward the player, charges within 2 units and blows up 2 s later.
            var player = Player();
            var hp = HP;
            Engine.Step(3);
            // Only the sign is checked: from x 20 toward the player at x 4 is leftward.
            Assert.True(epsilon.GetComponent<Rigidbody2D>().velocity.x < 0f);
            // The one out of reach gets no input and stays still, not pushed back and forth.
            for (int i = 0; i < 2; i++)
            {
                Engine.Step();
                Assert.Equal(0f, idle.GetComponent<Rigidbody2D>().velocity.x);
            }
            // At 5.5 it is 1.5 units from the player, inside the 2-unit charge distance, so it
            // blows up within the 127 steps.
            MoveTo(epsilon.gameObject, 5.5f, -2f);
            Engine.Step(127);
            Assert.False(epsilon);
            Assert.Equal(hp - 1, HP);
            // Its death leaves three SoulTip clones; the Mu's death adds three more, giving 6
            // below.
            Assert.Equal(3, Count("SoulTip"));

            // Mu, launched rightward, has turned to the player; touching it, it explodes.
            Engine.Step(130);
            // From (14, 8) toward the player near (4, -2) the direction is (-10, -10), about
            // (-0.71, -0.71), so these bounds accept it once it has turned.
            Assert.True(mu.transform.right.x < -0.5f && mu.transform.right.y < -0.3f);
            // Placed 0.8 from the player, close enough for the contact explosion.
            MoveTo(mu.gameObject, 4.8f, -2f);
            Engine.Step(2);
            Assert.False(mu);
            Assert.Equal(hp - 2, HP);
            Assert.Equal(6, Count("SoulTip"));
        }

        /// <summary>
        /// Built directly, without NewGame. The bullet, Mu and Epsilon prefabs share one inactive
        /// holder, so only their clones run.
        /// </summary>
        [Fact]
        public void J21_PhiRaisesItsStackItsCannonAlternatesMuAndEpsilonAndTheSpawnerEmitsARing()
        {
            var prefabs = Holder();
            var bullet = Child(prefabs, "Bullet");
            Add<Rigidbody2D>(bullet);
            Add<Bullet>(bullet);
            var muPrefab = Child(prefabs, "Mu");
            Add<AmorphousMu>(muPrefab, "rigidbody2D", Add<Rigidbody2D>(muPrefab));
            var epsilonPrefab = Child(prefabs, "Epsilon");
            Add<AmorphousEpsilon>(epsilonPrefab, "rigidbody2D", Add<Rigidbody2D>(epsilonPrefab));
            var phi = Node("Phi");
            var pivot = Child(phi, "Units");
            // Two units with heights 1 and 2; the stack's final height of 3, checked at the end,
            // is their sum.
            var units = new[] { 1f, 2f }.Select(h => Add<AmorphousPhiUnit>(Child(pivot, "Unit" + h), "height", h)).ToList();
            var head = Add<AmorphousPhiHeadUnit>(Child(phi, "Head"), "height", 1.5f, "agoRange", 0.5f, "agoTop", Child(phi, "Top").transform,
                "agoBottom", Child(phi, "Bottom").transform, "closeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
            Add<AmorphousPhi>(phi, "bootOnStart", true, "unitsPivot", pivot.transform, "head", head, "impulse", Add<CinemachineImpulseSource>(phi),
                "units", units);
            // Rotated 90 degrees, so the first Mu's z angle of 90 shows it follows the cannon's
            // rotation.
            Add<AmorphousPhiCannon>(Node("Cannon", 3f), "spawnInterval", 1f, "amorphousMuPrefab", muPrefab, "amorphousEpsilonPrefab", epsilonPrefab)
                .transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            // Interval 0.5 with four bullets per cycle at speed 2 and a lifetime of 1.
            Add<BulletSpawner>(Node("Spawner", -3f), "_BulletPrefab", bullet, "_Interval", 0.5f, "_EmitPerCycle", 4, "_Speed", 2f, "_Lifetime", 1f);

            // A ring of four flies out and is gone a second later.
            Engine.Step(33);
            // Exactly four bullets exist after 33 steps, so only one ring has been emitted by
            // then.
            var ring = Object.FindObjectsOfType<Bullet>();
            Assert.Equal(4, ring.Length);
            // Compared to three decimals, since the directions differ while each magnitude should
            // be 2.
            Assert.All(ring, b => Assert.Equal(2f, b.GetComponent<Rigidbody2D>().velocity.magnitude, 3));
            Engine.Step(62);
            // ring still holds the references, and each compares false once destroyed.
            Assert.All(ring, b => Assert.False(b));

            // The cannon fires a Mu along its rotation, then an Epsilon.
            Assert.Equal(90f, Assert.Single(Object.FindObjectsOfType<AmorphousMu>()).transform.eulerAngles.z, 3);
            // Sixty more steps bring the Epsilon; Assert.Single also requires that only one
            // exists.
            Engine.Step(60);
            Assert.Single(Object.FindObjectsOfType<AmorphousEpsilon>());

            // Boot: waits, shuts the jaw, raises the stack a unit at a time to 1 + 2.
            StepUntil(() => Engine.LogMessages.Any(m => m.Message == "Completed"), 900);
            // Reached only after the "Completed" log; 3 is the sum of the unit heights, and Top at
            // its parent's origin shows the jaw shut.
            Assert.Equal(3f, pivot.transform.localPosition.y, 0);
            Assert.Equal(Vector3.zero, phi.transform.Find("Top").localPosition);
        }

        /// <summary>
        /// Reads the private _State field as its name, so phases are compared as strings such as
        /// "Laser" and "Down".
        /// </summary>
        private static string Phase(EntityAmorphousTheta theta) => Get<object>(theta, "_State").ToString();

        /// <summary>
        /// The boss is switched on through a CircuitDefaultActivator that targets it; it needs no
        /// other trigger.
        /// </summary>
        [Fact]
        public void J22_ThetaRisesDropsFiresItsUnitsGoesDownWhenTheyFallAndLosesFortyHPPerCore()
        {
            EntityAmorphousTheta theta = null;
            CircuitDefaultActivator trigger = null;
            NewGame(() =>
            {
                var prefabs = Holder();
                var unit = Child(prefabs, "Unit");
                // The unit's turret does not auto-target, and has a 30-unit check radius and a
                // half-second cooldown, passed as overrides through Turret's field list.
                Add<AmorphousBetaChildUnit>(unit, "_LaserIrradiator", Turret(unit, "TargetCheckRadius", 30f, "CoolTime", 0.5f,
                    "InitializeOnStart", true, "AutoTarget", false));
                var node = Node("Theta", 4f, 5f);
                Add<CircleCollider2D>(node);
                // LaserPointPerState 4 matches the four child units counted after the rise; the
                // core prefab goes under the Core child that the test later breaks.
                theta = Add<EntityAmorphousTheta>(node, "_Rigidbody2D", Add<Rigidbody2D>(node), "BoundingSize", new Vector2(20f, 10f),
                    "SelfRadius", 1f, "TargetRenderer", Add<SpriteRenderer>(node), "MaterialEmissionIntensityPropertyName", "_Emission",
                    "MaterialFillPropertyName", "_Fill", "BlowSEPrefab", Child(prefabs, "BlowSE"), "MainCoreParent", Child(node, "Core").transform,
                    "MainCorePrefab", Child(prefabs, "Core"), "DropAttackEffect", Add<VisualEffect>(node), "DropAttackEffectRatePropertyName", "Rate",
                    "LaserChildPrefab", unit, "LaserDefaultPosition", new Vector2(2f, 0f), "LaserParent", Child(node, "Units").transform,
                    "LaserDestroySpark", Enumerable.Range(0, 4).Select(i => Add<VisualEffect>(Child(node, "Spark" + i))).ToArray(),
                    "LaserDestroySparkRatePropertyName", "Rate", "Ago", Child(node, "Ago").transform, "StaticLasers", new GameObject[0],
                    "DropAttackMinimumInterval", 1f, "LaserPointPerState", 4);
                trigger = Add<CircuitDefaultActivator>(Node("BossTrigger"), "targets", new CircuitActivatable[] { theta });
                return new Component[] { theta, trigger };
            });
            var hp = HP;

            // Switched on, it rises for 5 s, waits 5 s and spawns four units.
            trigger.IsActive = true;
            // Read at y 1 right after activation and at y 5 once DropAttack is reached.
            Assert.Equal(1f, theta.transform.position.y, 3);
            StepUntil(() => Phase(theta) == "DropAttack", 700);
            Assert.Equal(5f, theta.transform.position.y, 0);
            // The units are taken from the Units child that LaserParent names.
            var children = theta.GetComponentsInChildren<AmorphousBetaChildUnit>();
            Assert.Equal(4, children.Length);

            // Three locks on the player (falling needs dynamics), then the units' turrets fire.
            StepUntil(() => Phase(theta) == "Laser", 1500);
            // Laser and then DropAttack again make one full cycle, and the player must have lost
            // HP by its end.
            StepUntil(() => Phase(theta) == "DropAttack", 700);
            Assert.True(HP < hp);

            // Without units it is down; breaking its core costs 40 HP.
            foreach (var child in children) Object.Destroy(child.gameObject);
            // With every unit destroyed, one step is enough to reach Down.
            Engine.Step();
            Assert.Equal("Down", Phase(theta));
            // A non-null ActionInfo is what lets the ghost possess it.
            Assert.NotNull(theta.ActionInfo);
            // The ghost possesses the downed boss and V returns to the body.
            Press(KeyCode.V);
            // The V just before frees the ghost, so Act possesses the boss; the next V returns
            // control to the body.
            theta.Act();
            Assert.Same(theta, Players.CurrentPlayerSubject.CurrentBody);
            Press(KeyCode.V);
            Assert.Same(Players.Yokaze, Players.CurrentPlayerSubject.CurrentBody);
            // The first child of Core is the spawned core; going from it to 60 HP means the boss
            // was at 100 before.
            Object.Destroy(theta.transform.Find("Core").GetChild(0).gameObject);
            Engine.Step();
            Assert.Equal(60f, theta.HP);
            // It resumes DropAttack at once with a fresh set of four units.
            Assert.Equal("DropAttack", Phase(theta));
            Assert.Equal(4, theta.GetComponentsInChildren<AmorphousBetaChildUnit>().Length);
        }

        /// <summary>
        /// Floor 0's stop puts the car at y 0; the helper gets the host, the dash, its disabled
        /// soul and the two anchors.
        /// </summary>
        [Fact]
        public void J22_Event00008PressesTheThetaDashDropsTheElevatorAndWakesItsSoulAndASparkedBallHurtsIt()
        {
            AmorphousThetaDash dash = null;
            EventHelper_URuins_Event00008 helper = null;
            GameObject ballPrefab = null;
            NewGame(() =>
            {
                var host = Stop<ElevatorHost>(0, CarPrefab());
                ballPrefab = Child(Holder(), "Ball");
                Add<Rigidbody2D>(ballPrefab).isKinematic = true;
                Add<CircleCollider2D>(ballPrefab).isTrigger = true;
                Add<AmorphousThetaDashBall>(ballPrefab, "spark", Child(ballPrefab, "Spark"));
                var node = Node("ThetaDash", 30f, 20f);
                Add<BoxCollider2D>(node).size = new Vector2(2f, 2f);
                dash = Add<AmorphousThetaDash>(node, "rigidbody2D", Add<Rigidbody2D>(node), "rendererMain", Add<SpriteRenderer>(node),
                    "rendererTop", Add<SpriteRenderer>(Child(node, "Top")), "topUnit", node.transform.Find("Top"),
                    "shieldEffects", Child(node, "Shield"), "damageEffect", Add<ParticleSystem>(node), "ballPrefab", ballPrefab,
                    "beamers", new[] { Beamer(Child(node, "Beamer")) });
                var soul = Add<AmorphousThetaDashSoul>(node, "defaultBody", dash);
                // The soul starts disabled, so the dash does not move on its own until EnableSoul.
                soul.enabled = false;
                helper = Add<EventHelper_URuins_Event00008>(Node("Event00008"), "elevatorHost", host, "thetaDash", dash, "thetaDashSoul", soul,
                    "thetaDashFallAnchor", Node("FallAnchor", -20f, 2f).transform, "thetaDashBattleAnchor", Node("BattleAnchor", 12f, -2f).transform);
                return new Component[] { dash, soul };
            });

            // On the car it presses, timing out after 3 s (no landing without dynamics); the car drops 4 units.
            helper.SetThetaDashFallPosition();
            // The car is still at y 0 after 150 steps and 4 units lower after 180 more.
            helper.Press(2f, 4f);
            var car = ElevatorHost.GetElevator("S");
            Engine.Step(150);
            Assert.Equal(0f, car.transform.position.y, 3);
            Engine.Step(180);
            Assert.Equal(-4f, car.transform.position.y, 3);

            // Its soul wakes and starts the first hop leftward.
            helper.MoveThetaDashToBattle();
            helper.EnableSoul();
            Engine.Step(5);
            // Exactly -5 along x: the first hop heads left.
            Assert.Equal(-5f, dash.GetComponent<Rigidbody2D>().velocity.x);

            // A sparked ball carried into it costs one of its three HP.
            var ball = Object.Instantiate(ballPrefab, new Vector3(20f, 0f, 0f), Quaternion.identity).GetComponent<AmorphousThetaDashBall>();
            // A clone placed at x 20 is bound to the dash by Init, sparked by a friendly hit and
            // then moved onto the dash.
            ball.Init(dash, 10f);
            ball.Attack(FriendHit);
            ball.transform.position = dash.transform.position;
            Engine.Step(2);
            // 2 of its three HP left shows the ball counted once; within 70 more steps the ball
            // itself is gone.
            Assert.Equal(2f, dash.HP);
            Engine.Step(70);
            Assert.False(ball);

            // Its beamer points at the player for 3 s, then the beam follows and burns it.
            var hp = HP;
            // The returned UniTask is polled until it leaves Pending, with a limit of 700 steps.
            var laser = dash.LaserAsync(Player().transform);
            StepUntil(() => laser.Status != UniTaskStatus.Pending, 700);
            Assert.Equal(hp - 1, HP);
            // Once the task ends, the beamer body's edge collider is off again, so the beam no
            // longer hits.
            Assert.False(dash.GetComponentInChildren<EdgeCollider2D>().enabled);
        }

        /// <summary>
        /// Built directly, without NewGame; one step lets the new components start before the
        /// throw.
        /// </summary>
        [Fact]
        public void ThetaDashHandThrowsTheBallOntoItsTarget()
        {
            var hand = Child(Node("Anchor", 0f, 6f), "RightHand");
            var thrower = Add<AmorphousThetaDashHand>(hand, "handType", AmorphousThetaDashHand.AmorphousThetaDashHandType.Right,
                "grabAnchor", Child(hand, "Grab").transform);
            var ball = Node("Ball");
            var body = Add<Rigidbody2D>(ball);
            var target = Node("Target", 8f, 0f).transform;
            Engine.Step();

            var throwing = thrower.ThrowAsync(ball, target, default);
            // Polled until the throw's task leaves Pending, with a limit of 120 steps.
            StepUntil(() => throwing.Status != UniTaskStatus.Pending, 120);

            // Where the arc from the release point reaches the target's x, it is at the target's height.
            var from = (Vector2)ball.transform.position;
            // Horizontal motion has no acceleration, so the time to the target's x is distance
            // over vx; for example, release at x 0 with vx 4 gives t = 2 to reach x 8.
            var time = (target.position.x - from.x) / body.velocity.x;
            // Vertically y = y0 + vy t + g t²/2 under Physics2D gravity; for example, vy 0, g
            // -9.81 and t 1 give a drop of 4.905. Two decimals allow for rounding.
            Assert.Equal(target.position.y, from.y + body.velocity.y * time + 0.5f * Physics2D.gravity.y * time * time, 2);
        }

        /// <summary>
        /// The gate needs two active activators; the attack switch alone leaves it off, as the
        /// first check shows.
        /// </summary>
        [Fact]
        public void J23_SwitchesAndZoneDriveCircuitsThatBreakTheBridgeAndAct()
        {
            CircuitUnityEventInvoker gate = null;
            BridgeBreaker bridge = null;
            Switch push = null;
            AttackSwitch attack = null;
            Probe acted = null;
            NewGame(() =>
            {
                // Breaking is seen on these two joints, which end up disabled.
                bridge = Add<BridgeBreaker>(Node("Bridge"), "joints", new[] { Add<HingeJoint2D>(Node("J0")), Add<HingeJoint2D>(Node("J1")) });
                // The bridge gives way only with both switches on.
                gate = Add<CircuitUnityEventInvoker>(Node("Gate"), "Requied", 2);
                // Break is the gate's only listener, so the joints' state tells whether the gate
                // fired.
                Get<UnityEvent>(gate, "onActivated").AddListener(bridge.Break);
                var pushNode = Node("Switch", 10f, -3f);
                Add<Rigidbody2D>(pushNode);
                Add<SpriteRenderer>(pushNode);
                var pushActivator = Add<CircuitDefaultActivator>(pushNode, "targets", new CircuitActivatable[] { gate });
                // The id "sw" and SaveState true are what give the context its sw/IsActive flag.
                push = Add<Switch>(pushNode, "_ObjectID", Id("sw"), "SaveState", true, "PushPosition", new Vector2(0f, -0.25f));
                attack = Add<AttackSwitch>(Node("AttackSwitch"), "targets", new CircuitActivatable[] { gate }, "objectId", Id("as"), "saveState", true);
                acted = Add<Probe>(Node("Door"));
                var zoneNode = Node("Zone", 30f, 0f);
                Add<BoxCollider2D>(zoneNode).isTrigger = true;
                // The adaptor turns the zone's circuit signal into an Act on the probe.
                var zoneActivator = Add<CircuitDefaultActivator>(zoneNode, "targets",
                    new CircuitActivatable[] { Add<ActivatableActableAdaptor>(Node("Adaptor"), "target", acted) });
                // ActivateOnce, with its saved zone/IsAlreadyActivated flag, limits the zone to
                // one act.
                var zone = Add<FieldAutoActivator>(zoneNode, "_ObjectId", Id("zone"), "SaveState", true, "ActivateOnce", true);
                return new Component[] { pushActivator, push, attack, zoneActivator, zone };
            });

            attack.Attack(FriendHit);
            // The saved key is the object id followed by /IsActive.
            Assert.True(attack.IsActive && Context.GetBool("as/IsActive") && !gate.IsActive);

            // Pushed (weight needs dynamics), the switch stays past 0.8 for one step, then springs back.
            push.Push();
            // Push stands in for weight, since bodies get no dynamics here.
            Engine.Step();
            // Both switches on reach Requied 2, so the bridge's joints are disabled.
            Assert.True(gate.IsActive && Context.GetBool("sw/IsActive"));
            Assert.All(Get<HingeJoint2D[]>(bridge, "joints"), j => Assert.False(j.enabled));
            // -3.225 is 0.9 of the 0.25 push depth below the switch's y of -3, beyond the 0.8
            // mark.
            Assert.Equal(-3.225f, push.transform.position.y, 3);
            Engine.Step();
            // After the spring-back, the gate and the saved flag are both off again.
            Assert.False(gate.IsActive || Context.GetBool("sw/IsActive"));

            // The zone acts once on the player's entry, and saves it.
            var player = Player();
            // The player goes in at x 30, out to x 4 and in again: two entries, but a single act.
            foreach (var x in new[] { 30f, 4f, 30f })
            {
                MoveTo(player, x, 0f);
                Engine.Step(2);
            }
            Assert.Equal(1, acted.Acts);
            Assert.True(Context.GetBool("zone/IsAlreadyActivated"));
        }

        /// <summary>
        /// Built without NewGame; one step runs Start. Trace: with no activators on, below the
        /// threshold of 2, the inverted gate is on. a on plus inverted b off makes two, so the gate
        /// turns off. a off leaves one, so the gate turns on again, the third firing.
        /// </summary>
        [Fact]
        public void CircuitCountsDistinctActivatorsAgainstItsThresholdAndInverts()
        {
            var fired = 0;
            var gate = Add<CircuitUnityEventInvoker>(Node("Gate"), "Requied", 2, "Invert", true);
            Get<UnityEvent>(gate, "onActivated").AddListener(() => fired++);
            var a = Add<CircuitDefaultActivator>(Node("A"), "targets", new CircuitActivatable[] { gate });
            var b = Add<CircuitDefaultActivator>(Node("B"), "targets", new CircuitActivatable[] { gate }, "invert", true);
            Engine.Step();
            // Inverted, it starts active; Start's update and forced callback both fire.
            Assert.True(gate.IsActive);
            Assert.Equal(2, fired);

            // Before Initialize a value is only kept; the same value twice sends once.
            a.IsActive = true;
            // The true given before Initialize has not reached the gate.
            Assert.True(gate.IsActive);
            // After Initialize, the kept true and the same true set again reach the gate only
            // once.
            a.Initialize();
            a.IsActive = true;
            // An inverted activator left off turns targets on.
            b.Initialize();
            // b is inverted, so left off it reports active, giving the gate its second activator.
            Assert.True(b.IsActive);
            // Two active activators meet Requied 2, and the inverted gate goes off.
            Assert.False(gate.IsActive);
            a.IsActive = false;
            Assert.True(gate.IsActive);
            // Only the turn back on fires onActivated, taking the count from 2 to 3; turning off
            // did not fire it.
            Assert.Equal(3, fired);
        }

        [Fact]
        public void J24_LiftCarriesThePlayerAndTheElevatorRidesUpFromItsMenuAndIsCalledBack()
        {
            Lift lift = null;
            CircuitDefaultActivator liftSwitch = null;
            ElevatorHost ground = null, upper = null;
            var arrivals = 0;
            NewGame(() =>
            {
                // On the Ground layer at (4, -3) with a 2 by 1 box, just under the player's start
                // at (4, -2).
                var liftNode = Node("Lift", 4f, -3f);
                liftNode.layer = LayerMask.NameToLayer("Ground");
                Add<BoxCollider2D>(liftNode).size = new Vector2(2f, 1f);
                // Length 4 to the right from x 4 puts the far end at x 8, as checked below.
                lift = Add<Lift>(liftNode, "_Rigidbody2D", Add<Rigidbody2D>(liftNode), "LiftDirection", Lift.LiftDirectionType.Right,
                    "duration", 1f, "wait", 0.5f, "length", 4f, "Renderer", Add<MeshRenderer>(liftNode), "EmissionColorKey", "_EmissionColor");
                liftSwitch = Add<CircuitDefaultActivator>(Node("LiftSwitch"), "targets", new CircuitActivatable[] { lift });
                var car = CarPrefab();
                // Both floors share one car template; GetElevator later finds the shaft's car by
                // the name S.
                ground = Stop<ElevatorHost>(0, car);
                upper = Stop<ElevatorHost>(1, car);
                // Counts arrivals at the upper floor only.
                Get<UnityEvent>(upper, "onArrived").AddListener(() => arrivals++);
                return new Component[] { liftSwitch };
            });

            // Switched on, the lift reaches its far end in 1.5 s, carrying the player.
            var player = Player();
            liftSwitch.IsActive = true;
            Engine.Step(90);
            Assert.Equal(8f, lift.transform.position.x, 2);
            // Checked to one decimal only, since the player rides the lift instead of being set.
            Assert.Equal(8f, player.transform.position.x, 1);

            // The menu's "up" sends the car locked, the player held.
            var elevator = ElevatorHost.GetElevator("S");
            // The car starts at the ground floor's host.
            Assert.Same(ground, elevator.CurrentHost);
            // With the car here, Act runs the floor's move menu, whose action_Up sends the car.
            ground.Act();
            Engine.Step(5);
            Assert.True(elevator.IsLocked && elevator.IsMoving);
            Assert.True(Players.CurrentPlayerSubject.IsLiberationLocked.IsLocked);
            StepUntil(() => !elevator.IsMoving);
            Assert.Same(upper, elevator.CurrentHost);
            Assert.Equal(10f, elevator.transform.position.y);
            Assert.Equal(1, arrivals);
            // Both locks are released on arrival.
            Assert.False(elevator.IsLocked || Players.CurrentPlayerSubject.IsLiberationLocked.IsLocked);

            // The upper floor's "down" takes it back; acted on without the car, it calls the car up.
            Engine.Step(2);
            // The car is here, so Act runs this floor's move menu, whose action_Down sends it
            // back.
            upper.Act();
            StepUntil(() => elevator.CurrentHost == ground);
            Engine.Step(2);
            // Now the car is below, so Act runs the call menu instead and brings it up.
            upper.Act();
            StepUntil(() => elevator.CurrentHost == upper);
            Assert.Equal(10f, elevator.transform.position.y);
        }

        /// <summary>
        /// Each case's fuse event sets the story phase. Only when that equals needFusePhase,
        /// MS-A-c1-p0005, does the car reach floor 1; with MS-A-c1-p0000 it stays at 0. Either way
        /// the context ends up holding the phase the event set.
        /// </summary>
        [Theory]
        [InlineData("MS-A-c1-p0000", 0)]
        [InlineData("MS-A-c1-p0005", 1)]
        public void URuinsElevatorRidesUpOnlyOnceTheFusePhaseIsReached(string fuseEventSetsPhase, int floorReached)
        {
            ElevatorHost ground = null;
            NewGame(() =>
            {
                var car = CarPrefab();
                // The fuse script only sets the scenario state to the case's phase.
                var fuse = Script(Set(new SetScenarioStateCommand(), "targetState", fuseEventSetsPhase));
                ground = Stop<ElevatorHostURuins>(0, car, "needFusePhase", "MS-A-c1-p0005", "needFuseEvent", fuse);
                Stop<ElevatorHost>(1, car);
                return new Component[0];
            });

            ground.Act();
            // A fixed 600 steps rather than a wait for arrival, so the case where the car stays is
            // also observed.
            Engine.Step(600);
            Assert.Equal(floorReached, ElevatorHost.GetElevator("S").CurrentHost.Index);
            Assert.Equal(fuseEventSetsPhase, Context.ScenarioStates.MainScenario.ToString());
        }

        [Fact]
        public void J25_TurretShootsThePlayerItSeesAndPossessedFiresAFriendlyBeamAtASwitch()
        {
            LaserIrradiator turret = null;
            LGAttackSwitch target = null;
            NewGame(() =>
            {
                // At x 30 with a 10-unit radius, a check every 0.5 s and a 1 s cooldown;
                // Possessable lets the ghost take it.
                turret = Turret(Node("Turret", 30f, -2f), "TargetCheckInterval", 0.5f, "TargetCheckRadius", 10f, "CoolTime", 1f, "Possessable", true);
                // At x 27, between the turret and the player's later spot at x 22.
                var switchNode = Node("Switch", 27f, -2f);
                Add<LogicObjectIndicator>(switchNode, "indicator", Add<MeshRenderer>(switchNode));
                Add<BoxCollider2D>(switchNode);
                target = Add<LGAttackSwitch>(switchNode);
                return new Component[] { turret };
            });

            // In range, the player is aimed at, and shot after 0.5 s for one HP.
            var player = Player();
            var hp = HP;
            // x 22 is 8 from the turret, inside its radius.
            MoveTo(player, 22f, -2f);
            // After 30 steps there is no hit yet; 40 steps later the charged shot has landed.
            Engine.Step(30);
            Assert.Equal(hp, HP);
            Engine.Step(40);
            Assert.Equal(hp - 1, HP);
            // The enemy shot leaves the switch off.
            Assert.False(target.IsActive);
            // Back at x 4, 26 away and out of range, with 120 steps passing before the possession.
            MoveTo(player, 4f, -2f);
            Engine.Step(120);

            // Possessed by the ghost, it fires a friendly shot that flips the switch.
            var subject = Liberate();
            // With the ghost out, Act hands the turret to it, as CurrentSoul confirms.
            turret.Act();
            Assert.Same(subject, turret.CurrentSoul);
            StandInKeyboard.Press(KeyCode.X);
            Engine.Step(5);
            Assert.True(target.IsActive);
            // The friendly shot leaves the player's HP where the enemy shot left it.
            Assert.Equal(hp - 1, HP);

            // A beam shown with the default duration and fade burns the body it crosses.
            var beam = Beam(Node("Beam", 2f, -2f));
            // One step lets the new beam start before it is shown.
            Engine.Step();
            beam.ShowLaser(Vector2.zero, new Vector2(4f, 0f), true, false, false);
            Engine.Step(5);
            Assert.Equal(hp - 2, HP);
        }

        /// <summary>
        /// Creates node T, applies the field pairs and appends it to the asset's nodes; edges come
        /// from Link.
        /// </summary>
        private static T Graph<T>(LogicGraphAsset asset, params object[] fields) where T : LogicGraphNode, new()
        {
            var node = Set(new T(), fields);
            asset.Graph.Nodes.Add(node);
            return node;
        }

        private static T Link<T>(LogicGraphAsset asset, LogicGraphNode from, int fromPort, T to, int toPort) where T : LogicGraphNode
        {
            // Ports are taken by position, so each index depends on the order in which that node
            // type lists its ports.
            asset.Graph.Edges.Add(Set(new LogicGraphEdge(), "portIdFrom", from.Ports.ElementAt(fromPort).PortId,
                "portIdTo", to.Ports.ElementAt(toPort).PortId));
            // Returning to lets a node be built and linked in one expression, as with the latch.
            return to;
        }

        /// <summary>
        /// Only the exposed name is set; BuildDoorRoom binds the same names with SetReferenceValue.
        /// </summary>
        private static ExposedReference<GameObject> Ref(string name) => new ExposedReference<GameObject> { exposedName = new PropertyName(name) };

        // (switch AND story at c1-p0005) latches a saved toggle opening the door; the touch trigger holds the push down.
        private static LogicGraphAsset DoorGraph()
        {
            var asset = ScriptableObject.CreateInstance<LogicGraphAsset>();
            // Link appends to Graph.Edges, so an edge list is given here before any link.
            Set(asset.Graph, "edges", new List<LogicGraphEdge>());
            var and = Graph<And>(asset);
            // Both inputs go into the And node's port 0.
            Link(asset, Graph<SceneInput>(asset, "source", Ref("AttackSwitch")), 0, and, 0);
            Link(asset, Graph<ScenarioStateInput>(asset, "after", "MS-A-c1-p0005"), 0, and, 0);
            // The toggle's saveState true is what the restore test reads back after loading.
            var latch = Link(asset, and, 1, Graph<global::LogicGraphs.Toggle>(asset, "saveState", true), 0);
            Link(asset, latch, 2, Graph<SceneOutput>(asset, "target", Ref("Door")), 0);
            // A separate chain: the touch trigger feeds the push switch directly.
            Link(asset, Graph<SceneInput>(asset, "source", Ref("Touch")), 0, Graph<SceneOutput>(asset, "target", Ref("Push")), 0);
            return asset;
        }

        /// <summary>
        /// Holds the objects a door-room test looks at, so both graph tests share one builder.
        /// </summary>
        private sealed class DoorRoom
        {
            public JalneNixLogicGraphHost Host;
            public LGAttackSwitch Attack;
            public LGTouchTrigger Touch;
            public LGDoor Door;
            public LGPushSwitch Push;
            /// <summary>
            /// Two probes on the door node; only Loud asks to be told about restored states.
            /// </summary>
            public Probe Quiet, Loud;
        }

        private static DoorRoom BuildDoorRoom(LogicGraphAsset asset)
        {
            var room = new DoorRoom();
            // Outside a started game, the effect spawner of the host's MainSystem prefab.
            if (!InteractionEffectSpawner.Instance)
            {
                // The clone is made only when no spawner instance exists, so a started game's own
                // spawner is reused.
                Object.Instantiate(BuildMainSystemPrefab().GetComponentInChildren<InteractionEffectSpawner>(true).gameObject);
            }
            var attackNode = Node("AttackSwitch");
            Add<LogicObjectIndicator>(attackNode, "indicator", Add<MeshRenderer>(attackNode));
            room.Attack = Add<LGAttackSwitch>(attackNode);
            var touchNode = Node("Touch", 30f);
            Add<BoxCollider2D>(touchNode).isTrigger = true;
            room.Touch = Add<LGTouchTrigger>(touchNode);
            var doorNode = Node("Door", 20f);
            // The door body starts at y 0 and opens 3 higher, the y checked once it opens.
            room.Door = Add<LGDoor>(doorNode, "doorBody", Add<Rigidbody2D>(Node("DoorBody", 20f)), "speed", 2f, "openPositionDiff", new Vector2(0f, 3f));
            room.Quiet = doorNode.AddComponent<Probe>();
            room.Loud = doorNode.AddComponent<Probe>();
            room.Loud.Restore = true;
            var pushNode = Node("Push", 24f);
            // A pushHeight of 0.5 is the drop to y -0.5 checked while the trigger is held.
            room.Push = Add<LGPushSwitch>(pushNode, "switchBody", Add<Rigidbody2D>(pushNode), "pushHeight", 0.5f, "pushBack", false);
            // GraphAsset grouping keeps saved node states under the asset's StateGroupId, which
            // J26 looks up in the store.
            room.Host = Add<JalneNixLogicGraphHost>(Node("Logic"), "graphAsset", asset, "stateGroupType", LogicGraphHost.StateGroupType.GraphAsset);
            // Object names must equal the Ref names in DoorGraph, or the graph's inputs and
            // outputs stay unbound.
            foreach (var o in new[] { attackNode, touchNode, doorNode, pushNode }) room.Host.SetReferenceValue(new PropertyName(o.name), o);
            return room;
        }

        [Fact]
        public void J26_LogicGraphOpensTheDoorOnceStoryAndSwitchAllowAndKeepsItInTheSave()
        {
            var asset = DoorGraph();
            DoorRoom room = null;
            NewGame(() => new Component[] { (room = BuildDoorRoom(asset)).Host });

            // Too early in the story the door stays shut.
            room.Attack.Attack(FriendHit);
            Engine.Step(3);
            Assert.True(room.Attack.IsActive);
            Assert.False(room.Door.IsActive);

            // Only the story input changes; the attack switch is still on from before, so And now
            // passes and the toggle latches.
            Context.ScenarioStates.MainScenario.SetValue(ScenarioState.Parse("MS-A-c1-p0005"));
            Engine.Step(40);
            Assert.True(room.Door.IsActive);
            Assert.Equal(3f, Get<Rigidbody2D>(room.Door, "doorBody").position.y, 3);
            // Quiet hears the live opening exactly once.
            Assert.Equal(new[] { true }, room.Quiet.Heard);
            Assert.NotEmpty(Context.LogicGraphStateStore.Groups[asset.StateGroupId].Nodes);

            // Standing on the trigger holds the push switch down.
            var player = Player();
            // x 30 is the touch trigger's spot; the move back to (4, -2) is the player's start,
            // off the trigger.
            MoveTo(player, 30f, 0f);
            Engine.Step(3);
            Assert.True(room.Touch.IsActive && room.Push.IsActive);
            // Held at the full 0.5 push height below its start.
            Assert.Equal(-0.5f, room.Push.transform.position.y, 3);
            MoveTo(player, 4f, -2f);
            Engine.Step(3);
            Assert.False(room.Push.IsActive);
            // With pushBack false it still returns to 0 once the trigger is left.
            Assert.Equal(0f, room.Push.transform.position.y, 3);
        }

        /// <summary>
        /// Runs outside a started game: the save unit is registered by hand and each host is
        /// initialized explicitly.
        /// </summary>
        [Fact]
        public void LogicObjectsAreRestoredFromTheSavedStateWithoutReplayingCues()
        {
            var asset = DoorGraph();
            var unit = SaveUnit.CreateNewSaveUnit();
            // Set in the unit before UseSave, so the story input already passes when the switch is
            // hit.
            unit.GameContext.ScenarioStates.MainScenario.SetValue(ScenarioState.Parse("MS-A-c2-p0000"));
            UseSave(unit);
            var first = BuildDoorRoom(asset);
            first.Host.Initialize();
            first.Attack.Attack(FriendHit);
            Engine.Step(3);
            Assert.True(first.Door.IsActive);

            // Saved and loaded (values keep their types), the area is built again.
            unit.GameContext.LogicGraphStateStore.SetValue("g", "n", "i", 7);
            unit.GameContext.LogicGraphStateStore.SetValue("g", "n", "f", 0.5f);
            unit.GameContext.LogicGraphStateStore.SetValue("g", "n", "s", "open");
            unit.GameContext.LogicGraphStateStore.Commit();
            // The int, float and string values under group g and node n are saved with the unit
            // and read back typed below.
            var saving = SaveUnitIO.SaveAsync(unit, SaveUnitIO.GetAutoSaveSlot());
            StepUntil(() => saving.Status != UniTaskStatus.Pending);
            // Every root object in the active scene is destroyed, so the second room is built from
            // nothing and only the save carries state.
            foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects()) Object.Destroy(go);
            SaveUnitIO.UpdateSaveSlotsFromFileSystem();
            // Single requires exactly one existing slot, the auto-save just written.
            var loading = SaveUnitIO.LoadAsync(SaveUnitIO.GetExistingSlots().Single());
            StepUntil(() => loading.GetAwaiter().IsCompleted);
            // The loaded unit replaces the first through another UseSave.
            UseSave(loading.GetAwaiter().GetResult());
            var room = BuildDoorRoom(asset);
            room.Host.Initialize();
            Engine.Step(2);

            // The latch comes back; only the cue asking for restored states hears it.
            Assert.False(room.Attack.IsActive);
            // The attack switch comes back off while the door, behind the saved toggle, comes back
            // open.
            Assert.True(room.Door.IsActive);
            Assert.Empty(room.Quiet.Heard);
            Assert.Equal(new[] { true }, room.Loud.Heard);
            var store = Context.LogicGraphStateStore;
            Assert.True(store.TryGetValue("g", "n", "i", out int i) && i == 7 && store.TryGetValue("g", "n", "f", out float f) && f == 0.5f);
            Assert.True(store.TryGetValue("g", "n", "s", out string text) && text == "open");
            // A value stored as int is not read back as float.
            Assert.False(store.TryGetValue("g", "n", "i", out float _));
            // Writing a string to a key that holds an int throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => store.SetValue("g", "n", "i", "seven"));
        }

    }
}
