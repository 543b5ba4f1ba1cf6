using System;
using System.Linq;
using JalneNix;
using JalneNix.Effects;
using JalneNix.Entities;
using JalneNix.Interaction;
using JalneNix.ItemSystem;
using JalneNix.MainSystems.Save;
using JalneNix.Objects;
using JalneNix.Operation;
using JalneNix.UI;
using Seldemex.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Xunit.Abstractions;
using static Game.Tests.TestUtil;
using static Host.GameScenes;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    /// <summary>
    /// J16-J20: the player in the first area after a new game, as the host starts it.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        private readonly ITestOutputHelper output;

        public PlayerTests(ITestOutputHelper output)
        {
            this.output = output;
            FreshGame();
            NewGame();
        }

        public void Dispose()
        {
            foreach (var m in Engine.LogMessages.Where(m => m.Type != LogType.Log)) output.WriteLine(m.Type + " " + m.Message);
            EndGame();
        }

        private static PlayerSubject Subject => Players.CurrentPlayerSubject;
        private static PlayerInfo Info => Saves.GameContext.s_PlayerInfo;
        private static Vector3 At => Players.Yokaze.transform.position;

        private static T Collider<T>(GameObject go, string layer) where T : Collider2D
        {
            go.layer = LayerMask.NameToLayer(layer);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A possessable enemy body (EntityAmourphouseAlpha), set up by its own InitializeOnEnable flag.
        /// </summary>
        private static EntityAmourphouseAlpha Enemy(Vector3 position, float hp = 5f, int soulTips = 0)
        {
            // Built inactive, so its serialized fields are in place before OnEnable, as Unity loads a scene.
            var go = Node("Alpha", null, position);
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>();
            Collider<BoxCollider2D>(go, "Physical");
            var enemy = Add<EntityAmourphouseAlpha>(go, "DefaultHP", hp, "InitializeOnEnable", true, "FootPosition", go.transform,
                "_SpriteRenderer", go.AddComponent<SpriteRenderer>(), "DropAttackEffect", go.AddComponent<VisualEffect>(),
                "RandomSoundSource", go.AddComponent<AudioSource>(), "SoulTip", Get<GameObject>(InteractionEffectSpawner.Instance, "soulTipPrefab"),
                "SoulTipCount", soulTips);
            go.SetActive(true);
            return enemy;
        }

        /// <summary>An attack as an enemy's AttackUnit deals it at a position.</summary>
        private static bool EnemyAttack(Vector3 position, float power, EntityType owner = EntityType.Enemy)
        {
            var go = Node("EnemyAttack", null, position);
            var unit = Add<AttackUnit>(go, "_Animator", go.AddComponent<Animator>());
            unit.Initialize(new Attack { Owner = go, Power = power, OwnerEntityType = owner }, 0.5f, LayerMask.GetMask("Physical"), false, true);
            return unit.Execute();
        }

        [Fact]
        public void J16_ArrowsRunZJumpsXSlashes()
        {
            var yokaze = Players.Yokaze;
            var body = yokaze.GetComponent<Rigidbody2D>();
            var animator = yokaze.GetComponent<Animator>();

            Press(KeyCode.RightArrow, 10);
            Assert.True(body.velocity.x > 0f);
            Assert.True(animator.GetBool("isGrounded"));
            Press(KeyCode.LeftArrow, 3);
            Assert.Equal(-1f, yokaze.transform.localScale.x);

            // Off a ledge one press is one air jump.
            var ground = yokaze.transform.position;
            yokaze.transform.position = ground + new Vector3(0f, 5f, 0f);
            Press(KeyCode.Z);
            Assert.Equal(1, Get<int>(yokaze, "jumpCount"));
            yokaze.transform.position = ground;

            Press(KeyCode.Z);
            Assert.True(body.velocity.y > 4f);
            Assert.True(animator.GetBool("Jump"));

            // The slash steps 0.2-0.55 forward, here to the left (MovePosition is the only motion the stand-in has).
            var x = yokaze.transform.position.x;
            Press(KeyCode.X);
            Assert.InRange(x - yokaze.transform.position.x, 0.2f, 0.55f);
        }

        [Fact]
        public void J17_VLiberatesTheGhostXPossessesAndVReturns()
        {
            var enemy = Enemy(At + new Vector3(0.1f, 0f, 0f));
            var collider = Get<PolygonCollider2DCircleHelper>(Get<APField>(Players, "_APField"), "APFieldCollider").gameObject;

            Press(KeyCode.V);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultGhost, Subject.PlayerOperationState);
            Assert.True(Players.Asagi.gameObject.activeSelf);
            Assert.Equal((Vector2)At, Players.Asagi.Position);
            Assert.True(collider.activeSelf);
            // The ghost appears at the body; it cannot fly over to the enemy (no dynamics), so the enemy stands there.
            Assert.Same(enemy, Subject.CurrentActionInfo.Actable);

            Press(KeyCode.X);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.Possessing, Subject.PlayerOperationState);
            Assert.Same(Subject, enemy.CurrentSoul);
            Assert.False(Players.Asagi.gameObject.activeSelf);
            Assert.False(collider.activeSelf);
            Assert.Equal(1f, enemy.Highlight);

            // The possessed body obeys the arrows: it faces right (scale -1) and moves at the axis speed.
            Press(KeyCode.RightArrow, 2);
            Assert.Equal(-1f, enemy.transform.localScale.x);
            Assert.Equal(1f, enemy.GetComponent<Rigidbody2D>().velocity.x);

            Press(KeyCode.V);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultBody, Subject.PlayerOperationState);
            Assert.Null(enemy.CurrentSoul);
            Assert.Same(Subject, Players.Yokaze.CurrentSoul);
        }

        [Fact]
        public void J18_TheNearestActableIsPromptedAndXActsOnIt()
        {
            var items = SubsystemManager.GetSystem<ItemSystem>();
            var item = Object.Instantiate(Get<GameObject>(InteractionEffectSpawner.Instance, "FieldItemPrefab"), At, Quaternion.identity)
                .GetComponent<FieldItem>();
            item.SetItem("Screw", 3);
            var navigator = Get<ActionNavigator>(Players, "_ActionNavigator");

            Engine.Step(60);
            Assert.Same(item.ActionInfo, Subject.CurrentActionInfo);
            Assert.Same(item.ActionInfo, navigator.CurrentActionInfo);
            var prompt = Get<TextMeshProUGUI>(navigator, "NavigationText");
            Assert.Equal("[Keyboard:x] 拾う", prompt.text);
            Assert.Equal(1f, prompt.color.a);

            Press(KeyCode.X);
            Assert.False(item);
            Assert.Equal(3, items.Items.Single(g => g.ItemTemplete.Name == "Screw").Count);
            Assert.Null(Subject.CurrentActionInfo);
            Assert.Equal("ネジ x3", Object.FindObjectOfType<ItemGetElement>().GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void J19_DamageCoolsDownAndHPZeroIsGameOverThenReload()
        {
            var hp = Info.PlayerHP;
            var main = MainSystem.Instance;
            var panel = Get<GameObject>(Players, "_GameOverPanel");
            var yokaze = Players.Yokaze;

            Assert.True(EnemyAttack(At, 1f));
            Assert.Equal(hp - 1, Info.PlayerHP);
            Assert.False(EnemyAttack(At, 1f));
            Engine.Step(125);
            Assert.True(EnemyAttack(At, 100f));
            Assert.Equal(0, Info.PlayerHP);

            Engine.Step();
            Assert.True(panel.activeSelf);
            Assert.False(yokaze);
            StepUntil(() => MainSystem.Instance != main && Initialized && !SceneManager.GetSceneByName("SaveUnitLoading").isLoaded);
            Engine.Step(300);
            // One game over reloads once.
            Assert.Equal(2, Engine.LogMessages.Count(m => m.Message.EndsWith("Setup subsystems start.")));
            Assert.Equal(hp, Info.PlayerHP);
            Assert.True(Players.Yokaze);
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultBody, Subject.PlayerOperationState);
        }

        [Fact]
        public void J20_ASlashKillsTheEnemyWithHitStopAndDropsScrewsAndSoulTipsThatFillSP()
        {
            Info.PlayerMaxSP = 10;
            Info.PlayerSP = 0;
            var enemy = Enemy(At + new Vector3(1f, 0f, 0f), 1f, 2);

            // Seed 2 makes the 30% screw drop happen.
            Random.InitState(2);
            Press(KeyCode.X);
            Assert.False(enemy);
            Assert.NotNull(GameObject.Find("Hit(Clone)"));
            Assert.NotNull(GameObject.Find("Explosion(Clone)"));
            Assert.Equal("Screw", Get<string>(Object.FindObjectOfType<FieldItem>(), "ItemName"));
            // The tips land on the player's SoulTipCollector (they cannot fly off: no dynamics).
            Assert.Equal(2, Object.FindObjectsOfType<SoulTip>().Length);
            Assert.Equal(2, Info.PlayerSP);

            // No clip plays in the stand-in: the slash's animation is put past its hit-stop point, then past its end.
            var unit = Object.FindObjectOfType<AttackUnit>();
            unit.GetComponent<Animator>().Play("Slash", 0, 0.5f);
            Engine.Step();
            Assert.Equal(0f, Time.timeScale);
            unit.GetComponent<Animator>().Play("Slash", 0, 1.5f);
            Engine.Step(30);
            Assert.False(unit);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void AttacksHitOnlyTheOtherSide()
        {
            var enemy = Enemy(At + new Vector3(3f, 0f, 0f));
            var mu = Node("Mu", null, At + new Vector3(6f, 0f, 0f));
            Collider<BoxCollider2D>(mu, "Physical");
            var entity = Add<AmorphousMu>(mu, "rigidbody2D", mu.AddComponent<Rigidbody2D>());
            // As AreaInitializer sets up an area's IInitializables.
            entity.Initialize();
            var hp = Info.PlayerHP;

            // Enemy attacks miss enemies; friendly ones miss the player; an owner without a side misses an Entity.
            Assert.False(EnemyAttack(enemy.transform.position, 1f));
            Assert.False(EnemyAttack(At, 1f, EntityType.Friend));
            Assert.False(EnemyAttack(mu.transform.position, 1f));
            Assert.False(EnemyAttack(mu.transform.position, 1f, EntityType.None));
            Assert.Equal(5f, enemy.HP);
            Assert.Equal(5f, entity.HP);
            Assert.Equal(hp, Info.PlayerHP);

            Assert.True(EnemyAttack(enemy.transform.position, 2f, EntityType.Friend));
            Assert.True(EnemyAttack(mu.transform.position, 2f, EntityType.Neutral));
            Assert.True(EnemyAttack(At, 2f, EntityType.Neutral));
            Assert.Equal(3f, enemy.HP);
            Assert.Equal(3f, entity.HP);
            Assert.Equal(hp - 2, Info.PlayerHP);
        }

        [Fact]
        public void SPRefillsInTheBodyDrainsInTheGhostAndByDistanceWhilePossessing()
        {
            Info.PlayerMaxSP = 10;
            Info.PlayerSP = 5;
            // The fraction carried since the spawn is dropped.
            Set(Players, "spToAdd", 0f);
            var far = Enemy(At + new Vector3(0.1f, 0f, 0f));

            // +0.7 per second in the body: one point in 1/0.7 s (86 frames).
            Engine.Step(90);
            Assert.Equal(0.7f, Players.SPChangingRate);
            Assert.Equal(6, Info.PlayerSP);

            // -0.4 per second as the ghost: one point in 2.5 s.
            Press(KeyCode.V);
            Engine.Step(165);
            Assert.Equal(-0.4f, Players.SPChangingRate);
            Assert.Equal(5, Info.PlayerSP);

            // Possessing drains 0.035 per unit of distance, at least 0.25.
            Press(KeyCode.X);
            Assert.Equal(-0.25f, Players.SPChangingRate);
            far.transform.position = At + new Vector3(20f, 0f, 0f);
            Engine.Step();
            Assert.Equal(-0.7f, Players.SPChangingRate, 4);

            // At SP 0 the player is pulled back to the body.
            Info.PlayerSP = 0;
            Engine.Step();
            Assert.Equal(PlayerSubject.PlayerOperationStateType.DefaultBody, Subject.PlayerOperationState);
            Assert.Null(far.CurrentSoul);
        }
    }
}
