using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Ixrolor.Dialog;
using JalneNix;
using JalneNix.Effects;
using JalneNix.Entities;
using JalneNix.InputSystem;
using JalneNix.Interaction;
using JalneNix.ItemSystem;
using JalneNix.Ixrolor;
using JalneNix.Localization;
using JalneNix.MainSystems;
using JalneNix.Objects;
using JalneNix.Operation;
using JalneNix.UI;
using JalneNix.Wwise;
using ORLL.Unity;
using Seldemex.Utilities;
using Skeu;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Unity's part on the start path: the boot hooks, and the scenes and assets the game loads by
    /// name, built from the project's classes (the editor's scenes and prefabs are not in the tree).
    /// </summary>
    public static class GameScenes
    {
        public const string MainSystemKey = "MainSystem";
        public const string FirstArea = "URuins_B4";
        public const string JapanesePack = "3f2a7c1e-5b8d-4e6a-9c0f-7d1e2b4a6c58";

        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Runs the [RuntimeInitializeOnLoadMethod] hooks in Unity's order, AfterSceneLoad ones once
        /// the first scene ("Title") has loaded, and loads it.
        /// </summary>
        public static void Boot()
        {
            RunHooks(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.sceneLoaded += AfterFirstSceneLoad;
            SceneManager.LoadScene("Title");
        }

        private static void AfterFirstSceneLoad(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= AfterFirstSceneLoad;
            RunHooks(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunHooks(params RuntimeInitializeLoadType[] order)
        {
            var hooks = typeof(MainSystem).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (Method: m, Load: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType))
                .Where(h => h.Load != null).ToList();
            foreach (var load in order)
            {
                foreach (var hook in hooks.Where(h => h.Load == load))
                {
                    try
                    {
                        hook.Method.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
            }
        }

        /// <summary>
        /// Registers "Title" (build index 0), "SaveUnitLoading", the first area and the MainSystem
        /// prefab, which it returns. Call again after Engine.Reset.
        /// </summary>
        public static GameObject Register()
        {
            SceneRegistry.Register("Title", BuildTitle);
            SceneRegistry.Register("SaveUnitLoading", BuildSaveUnitLoading);
            SceneRegistry.Register(FirstArea, BuildArea);
            var main = BuildMainSystemPrefab();
            AssetRegistry.Register(MainSystemKey, main);
            AssetRegistry.Register("ScrewIcon", Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), Vector2.zero));
            return main;
        }

        /// <summary>
        /// The save-slot menu (new game first, then the slots UITitle adds from its template), the
        /// fades, logo, version text and BGM source UITitle drives.
        /// </summary>
        public static void BuildTitle()
        {
            Events();
            Add<SkeuManager>(Node("SkeuManager"));
            var canvas = Node("Canvas").transform;
            var slotsNode = Node("SaveSlots", canvas);
            var slots = slotsNode.AddComponent<RectTransform>();
            var menu = Add<SkeuMenuGroup>(slotsNode, "showOnActivate", true);
            var newGame = Item("NewGame", menu, slots, "New Game");
            var templates = Node("Templates", canvas);
            templates.SetActive(false);
            var logo = Node("Logo", canvas);
            // The logo's own material, whose _Cutout the dissolve drives.
            Add<Image>(logo).material = new Material(Shader.Find("UI/Default"));
            Add<UITitle>(Node("UITitle"), "versionText", Add<Text>(Node("Version", canvas)), "fade", Fade(Node("Fade", canvas)),
                "titleLogoCover", Fade(Node("LogoCover", canvas)), "logo", Add<UIEmissiveDissolveExposition>(logo),
                "initialMenu", menu, "saveSlotItemTemplate", Item("SaveSlot", menu, templates.transform, "").gameObject,
                "newGameSaveSlotItem", newGame, "saveSlotItemRoot", slots, "bgmSource", Add<WwiseBGMSource>(Node("BGM")));
        }

        /// <summary>
        /// SaveUnitLoading with its fade and the reference to the MainSystem prefab.
        /// </summary>
        public static void BuildSaveUnitLoading()
        {
            Add<SaveUnitLoading>(Node("SaveUnitLoading"), "fade", Fade(Node("Fade")),
                "MainSystemPrefab", new AssetReferenceGameObject(MainSystemKey));
        }

        /// <summary>
        /// The first area: AreaRoot with its AreaInitializer, the save point SP0 a new game starts at
        /// and the area's AreaDefinition collider.
        /// </summary>
        public static void BuildArea()
        {
            var root = Node("AreaRoot");
            var bounds = Node("AreaDefinition", root.transform);
            bounds.layer = LayerMask.NameToLayer("AreaDefinition");
            var area = Add<BoxCollider2D>(bounds);
            area.isTrigger = true;
            area.size = new Vector2(80f, 40f);
            Add<AreaInitializer>(root, "InternalSavePoints", new[] { Node("SP0", root.transform, new Vector3(4f, -2f, 0f)) },
                "_AreaName", FirstArea);
        }

        /// <summary>
        /// The MainSystem prefab and the player prefabs, kept under an inactive holder as assets
        /// outside the scenes: MainSystem with the menu and event systems, the player, camera, HUD,
        /// language, progress, BGM and environment subsystems, the waiting panel, the item notice,
        /// the effect spawner, the event players and the area, item and scenario data.
        /// </summary>
        public static GameObject BuildMainSystemPrefab()
        {
            var holder = Node("Prefabs");
            holder.SetActive(false);
            Object.DontDestroyOnLoad(holder);
            var main = Node("MainSystem", holder.transform);
            var t = main.transform;
            // First, so its Update runs before the player's: an Escape that opens a menu is not also its cancel.
            Add<SkeuManager>(Node("SkeuManager", t));
            Events(t);

            var camera = Add<Camera>(Node("Main Camera", t));
            camera.gameObject.tag = "MainCamera";
            var cameraNode = Node("CameraManager", t);
            Add<CompositeCollider2D>(cameraNode);
            var cameraManager = Add<CameraManager>(cameraNode, "Cam", camera, "VCam", Add<CinemachineVirtualCamera>(Node("VCam", t)),
                "Confiner", Add<CinemachineConfiner>(cameraNode), "Tracker", Add<PlayerTracker>(Node("Tracker", t)),
                "APFieldPlane", Node("APFieldPlane", camera.transform));

            var hudNode = Node("HUD", t);
            var hudRect = hudNode.AddComponent<RectTransform>();
            var hud = Add<HUDManager>(hudNode);
            var waitingNode = Node("WaitingPanel", hudRect);
            var panel = Node("Panel", waitingNode.transform);
            panel.SetActive(false);
            var waiting = Add<UIWaitingPanel>(waitingNode, "fadeBlack", Fade(Node("Black", waitingNode.transform)), "activationTarget", panel);
            var areaNameNode = Node("AreaName", hudRect);
            var areaName = Add<AreaName>(areaNameNode, "areaNameText", Add<Text>(Node("Name", areaNameNode.transform)),
                "areaNameCaptionText", Add<Text>(Node("Caption", areaNameNode.transform)));
            var box = Node("NavigationBox", hudRect);
            var boxRect = box.AddComponent<RectTransform>();
            Add<Image>(box);
            var gameOver = Node("GameOverPanel", hudRect);
            gameOver.SetActive(false);
            var progressNode = Node("ProgressPanel", hudRect);
            var progress = Add<UIProgressPanel>(progressNode, "fade", Fade(Node("ProgressFade", progressNode.transform)),
                "label", Add<Text>(Node("ProgressLabel", progressNode.transform)));
            var element = Node("ItemGetElement", holder.transform);
            element.AddComponent<RectTransform>();
            Add<ItemGetElement>(element, "IconImage", Add<Image>(Node("Icon", element.transform)), "NameText", Add<Text>(Node("Name", element.transform)));
            var itemGet = Add<ItemGet>(Node("ItemGet", hudRect), "ElementPrefab", element, "ElementHeight", 30f,
                "ElementParent", Node("ItemGets", hudRect).AddComponent<RectTransform>());

            var fieldItem = Node("FieldItem", holder.transform);
            fieldItem.layer = LayerMask.NameToLayer("Actable");
            Add<CircleCollider2D>(fieldItem).isTrigger = true;
            Add<FieldItem>(fieldItem);
            var tip = Node("SoulTip", holder.transform);
            Add<Rigidbody2D>(tip);
            var tipCollider = Add<CircleCollider2D>(tip);
            tipCollider.isTrigger = true;
            tipCollider.radius = 0.2f;
            Add<SoulTip>(tip, "GetSoundSource", Add<AudioSource>(tip));
            var effects = Node("InteractionEffectSpawner", t);
            Add<InteractionEffectSpawner>(effects, "HitEffects", new[] { Node("Hit", holder.transform) }, "Spark", Node("Spark", holder.transform),
                "Explosion", Node("Explosion", holder.transform), "FieldItemPrefab", fieldItem, "soulTipPrefab", tip,
                "ImpulseSource", Add<CinemachineImpulseSource>(effects), "CameraShakeImpactSoundSource", Add<AudioSource>(effects));

            var playerNode = Node("PlayerSystem", t);
            var input = Add<InputReceiver>(playerNode, "schemeSwitch", Add<InputControlSchemeSwitch>(playerNode, "anyInputAction", new InputAction()),
                "spriteAsset", ScriptableObject.CreateInstance<TMP_SpriteAsset>());
            var navigator = Add<ActionNavigator>(Node("ActionNavigator", hudRect), "NavigationBox", boxRect,
                "NavigationText", Add<TextMeshProUGUI>(Node("NavigationText", boxRect)), "MainCamera", camera, "HUDCanvas", hudRect,
                "inputReceiver", input);
            var apCollider = Node("APFieldCollider", holder.transform);
            Add<PolygonCollider2D>(apCollider);
            Add<PolygonCollider2DCircleHelper>(apCollider);
            var apNode = Node("APField", t);
            var apField = Add<APField>(apNode, "APFieldColliderPrefab", apCollider, "APFieldEffect", Add<MeshRenderer>(apNode),
                "APFieldSESource", Add<AudioSource>(apNode));
            // The body touches triggers as the player.
            var yokaze = Body<EntityYokaze>("Yokaze", holder.transform);
            yokaze.tag = "Player";
            Add<BoxCollider2D>(yokaze);
            Add<EntityYokaze>(yokaze, "DamageSoundSource", Add<AudioSource>(yokaze));
            var line = Node("PossessionLine", t);
            var playerSystem = Add<PlayerSystem>(playerNode, "DefaultBodyPrefab", yokaze,
                "DefaultGhostPrefab", Body<EntityAsagiGhost>("Asagi", holder.transform), "_InputReceiverMain", input,
                "AreaDefinition", (LayerMask)LayerMask.GetMask("AreaDefinition"), "_APField", apField, "_ActionNavigator", navigator,
                "_AreaName", areaName, "_GameOverPanel", gameOver, "Actable", (LayerMask)LayerMask.GetMask("Actable"),
                "Possessable", (LayerMask)LayerMask.GetMask("Physical"), "_PossessionLine", line, "_PossessionSESource", Add<AudioSource>(line));
            var bgm = Add<BGMSystem>(Node("BGMSystem", t), "stNone", new AK.Wwise.State { GroupName = "BGM", Name = "None" },
                "evPlayBgmMain", new AK.Wwise.Event { Name = "Play_BGM" });
            var environment = Add<EnvironmentEffectSystem>(Node("EnvironmentEffects", t), "stNone", new AK.Wwise.State { GroupName = "Env", Name = "None" });
            var eventPlayer = Node("EventScriptPlayer", t);
            Add<JalneNixEventScriptPlayer>(eventPlayer);
            Add<DialogModule>(eventPlayer);

            var layout = ScriptableObject.CreateInstance<AreaLayout>();
            layout.Areas.Add(new AreaLayoutNode { AreaName = FirstArea, NodeGuid = FirstArea });
            Add<MainSystem>(main, "subsystems", new Object[] { playerSystem, cameraManager, hud,
                    Add<LocalizationManager>(Node("Localization", t), "DefaultPackGuid", JapanesePack), progress, bgm, environment },
                "GameContextHolder", new MonoBehaviour[] { hud }, "areaLayout", layout,
                "itemDictionary", Set(ScriptableObject.CreateInstance<ItemDictionary>(), "_Entries", Screws()),
                "scenarioStateDefinition", ScriptableObject.CreateInstance<ScenarioStateDefinition>(),
                "waitingPanel", waiting, "_HUDManagerInstance", hud, "itemGet", itemGet,
                "_EventScriptPlayer", Add<JalneNix.EventSystem.EventScriptPlayer>(main));
            return main;
        }

        /// <summary>
        /// The screws enemies drop and shops take.
        /// </summary>
        private static ItemDictionaryEntryList Screws() => new ItemDictionaryEntryList
        {
            new ItemDictionaryEntry
            {
                Name = "Screw", ClassName = "ItemStatic", UseEntry = true, IsGroupable = true, MaxGroupingCount = 9999,
                DisplayName = new LocalizedString("Item/DisplayName/Screw", "Screw"),
                Description = new LocalizedString("Item/Description/Screw", "Screw"), ItemIconReference = new AssetReferenceSprite("ScrewIcon")
            }
        };

        /// <summary>
        /// A player body prefab: the entity with the components it requires and its foot point.
        /// </summary>
        private static GameObject Body<T>(string name, Transform holder) where T : Component
        {
            var go = Node(name, holder);
            Add<Animator>(go);
            Add<Rigidbody2D>(go);
            Add<SpriteRenderer>(go);
            return Add<T>(go, "FootPosition", Node("Foot", go.transform, new Vector3(0f, -0.5f, 0f)).transform,
                "Ground", (LayerMask)LayerMask.GetMask("Ground")).gameObject;
        }

        private static SkeuMenuItem Item(string name, SkeuMenuGroup group, Transform parent, string label)
        {
            var item = Add<SkeuMenuItem>(Node(name, parent), "hostMenuGroup", group);
            Add<Text>(Node("Label", item.transform)).text = label;
            return item;
        }

        /// <summary>
        /// An EventSystem with the standalone input module.
        /// </summary>
        public static void Events(Transform parent = null) => Add<StandaloneInputModule>(Add<EventSystem>(Node("EventSystem", parent)).gameObject);

        /// <summary>
        /// A UIFade over an Image on go.
        /// </summary>
        public static UIFade Fade(GameObject go) => Add<UIFade>(go, "targetGraphics", new Graphic[] { Add<Image>(go) });

        /// <summary>
        /// A new GameObject under parent (a root of the scene being built when null).
        /// </summary>
        public static GameObject Node(string name, Transform parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>
        /// Gets or adds a component, then sets fields by name.
        /// </summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            return Set(go.GetComponent<T>() ?? go.AddComponent<T>(), fields);
        }

        /// <summary>
        /// Sets fields by name (private ones and those of base classes too): name, value, name, value...
        /// </summary>
        public static T Set<T>(T target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Field(target.GetType(), (string)fields[i]).SetValue(target, fields[i + 1]);
            return target;
        }

        /// <summary>
        /// The field (or auto-property's backing field) of that name on start or a base type.
        /// </summary>
        public static FieldInfo Field(Type start, string name)
        {
            for (var type = start; type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Fields) ?? type.GetField($"<{name}>k__BackingField", Fields);
                if (field != null) return field;
            }
            throw new MissingFieldException(start.Name, name);
        }
    }
}
