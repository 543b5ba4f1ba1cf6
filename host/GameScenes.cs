using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Ixrolor;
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
using JalneNix.UI.UIOperation;
using JalneNix.Wwise;
using ORLL.Unity;
using Seldemex.Utilities;
using Skeu;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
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
    public static partial class GameScenes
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

        public static void RunHooks(params RuntimeInitializeLoadType[] order)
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
            return main;
        }

        /// <summary>
        /// The save-slot menu (the author's page and quit above new game, which is focused first,
        /// then the slots UITitle adds from its template, each describing itself when focused), the
        /// fades, logo, version text, description, save preview text and BGM source UITitle drives.
        /// </summary>
        public static void BuildTitle()
        {
            Events();
            Add<SkeuManager>(Node("SkeuManager"));
            var canvas = Node("Canvas").transform;
            var slotsNode = Node("SaveSlots", canvas);
            var slots = slotsNode.AddComponent<RectTransform>();
            var menu = Add<SkeuMenuGroup>(slotsNode, "showOnActivate", true, "defaultSelection", 2);
            var author = Item("Author", menu, slots, "Author");
            var quit = Item("Quit", menu, slots, "Quit");
            var newGame = Item("NewGame", menu, slots, "New Game");
            var templates = Hidden("Templates", canvas);
            var slot = Item("SaveSlot", menu, templates.transform, "");
            var logo = Node("Logo", canvas);
            // The logo's own material, whose _Cutout the dissolve drives.
            Add<Image>(logo).material = new Material(Shader.Find("UI/Default"));
            var description = Label("Description", canvas);
            var title = Add<UITitle>(Node("UITitle"), "versionText", Add<Text>(Node("Version", canvas)), "fade", Fade(Node("Fade", canvas)),
                "titleLogoCover", Fade(Node("LogoCover", canvas)), "logo", Add<UIEmissiveDissolveExposition>(logo),
                "initialMenu", menu, "saveSlotItemTemplate", slot.gameObject, "newGameSaveSlotItem", newGame, "saveSlotItemRoot", slots,
                "bgmSource", Add<WwiseBGMSource>(Node("BGM")), "previewSaveUnitText", Label("Preview", canvas),
                "actionDescription", Add<UITextShuffle>(description.gameObject, "target", description));
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(author, "onSubmit"), title.JumpToTwitter);
            UnityEventTools.AddPersistentListener(Get<UnityEvent>(quit, "onSubmit"), title.Quit);
            // Each entry describes itself when focused.
            UnityEventTools.AddStringPersistentListener(Get<UnityEvent>(author, "onFocused"), title.UpdateActionDescription, "作者のページを開きます");
            UnityEventTools.AddStringPersistentListener(Get<UnityEvent>(quit, "onFocused"), title.UpdateActionDescription, "ゲームを終了します");
            UnityEventTools.AddStringPersistentListener(Get<UnityEvent>(newGame, "onFocused"), title.UpdateActionDescription, "新しくゲームを始めます");
            UnityEventTools.AddStringPersistentListener(Get<UnityEvent>(slot, "onFocused"), title.UpdateActionDescription, "この記録から再開します");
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
        /// The first area: AreaRoot with its AreaInitializer, the save point SP0 a new game starts at,
        /// the ground under it and the area's AreaDefinition collider.
        /// </summary>
        public static void BuildArea()
        {
            var root = Node("AreaRoot");
            var bounds = Node("AreaDefinition", root.transform);
            bounds.layer = LayerMask.NameToLayer("AreaDefinition");
            var area = Add<BoxCollider2D>(bounds);
            area.isTrigger = true;
            area.size = new Vector2(80f, 40f);
            // Its top is at y -2.5, where the body's foot stands.
            var ground = Node("Ground", root.transform, new Vector3(4f, -3f, 0f));
            ground.layer = LayerMask.NameToLayer("Ground");
            Add<BoxCollider2D>(ground).size = new Vector2(80f, 1f);
            Add<AreaInitializer>(root, "InternalSavePoints", new[] { Node("SP0", root.transform, new Vector3(4f, -2f, 0f)) },
                "_AreaName", FirstArea);
        }

        /// <summary>
        /// The MainSystem prefab and the player prefabs, kept under an inactive holder as assets
        /// outside the scenes: MainSystem with the menu and event systems, the player, camera, HUD,
        /// language, progress, BGM, environment, shop and tutorial subsystems, the pause menu, the
        /// waiting panel, the item notice, the effect spawner, the event players with their dialog
        /// windows, the legacy menus, the Discord activity and the area, item, scenario and shinen
        /// data.
        /// </summary>
        public static GameObject BuildMainSystemPrefab()
        {
            var holder = Hidden("Prefabs");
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
                "APFieldPlane", Node("APFieldPlane", camera.transform), "HUDCamera", Add<Camera>(Node("HUDCamera", t)));

            var hudNode = Node("HUD", t);
            var hudRect = hudNode.AddComponent<RectTransform>();
            var hud = Add<HUDManager>(hudNode);
            var waitingNode = Node("WaitingPanel", hudRect);
            var panel = Hidden("Panel", waitingNode.transform);
            var waiting = Add<UIWaitingPanel>(waitingNode, "fadeBlack", Fade(Node("Black", waitingNode.transform)), "activationTarget", panel);
            var areaNameNode = Node("AreaName", hudRect);
            var areaName = Add<AreaName>(areaNameNode, "areaNameText", Add<Text>(Node("Name", areaNameNode.transform)),
                "areaNameCaptionText", Add<Text>(Node("Caption", areaNameNode.transform)));
            var box = Node("NavigationBox", hudRect);
            var boxRect = box.AddComponent<RectTransform>();
            Add<Image>(box);
            var gameOver = Hidden("GameOverPanel", hudRect);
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
            var line = Node("PossessionLine", t);
            var playerSystem = Add<PlayerSystem>(playerNode, "DefaultBodyPrefab", BuildBody(holder.transform),
                "DefaultGhostPrefab", Body<EntityAsagiGhost>("Asagi", holder.transform), "_InputReceiverMain", input,
                "AreaDefinition", (LayerMask)LayerMask.GetMask("AreaDefinition"), "_APField", apField, "_ActionNavigator", navigator,
                "_AreaName", areaName, "_GameOverPanel", gameOver, "Actable", (LayerMask)LayerMask.GetMask("Actable"),
                "Possessable", (LayerMask)LayerMask.GetMask("Physical"), "_PossessionLine", line, "_PossessionSESource", Add<AudioSource>(line));
            var bgm = Add<BGMSystem>(Node("BGMSystem", t), "stNone", new AK.Wwise.State { GroupName = "BGM", Name = "None" },
                "evPlayBgmMain", new AK.Wwise.Event { Name = "Play_BGM" });
            var environment = Add<EnvironmentEffectSystem>(Node("EnvironmentEffects", t), "stNone", new AK.Wwise.State { GroupName = "Env", Name = "None" });
            var (soulGlyphs, tutorial) = BuildHud(hud, holder.transform, input);
            var itemPage = BuildPauseMenu(hud, holder.transform, playerSystem, Add<MainSystem>(main));
            var shop = BuildShop(hud, holder.transform);
            var eventPlayer = BuildEventPlayers(main, holder.transform);
            Add<DiscordActivityUpdater>(Node("DiscordActivity", t));

            var layout = ScriptableObject.CreateInstance<AreaLayout>();
            layout.Areas.Add(new AreaLayoutNode { AreaName = FirstArea, NodeGuid = FirstArea });
            Add<MainSystem>(main, "subsystems", new Object[] { playerSystem, cameraManager, hud,
                    Add<LocalizationManager>(Node("Localization", t), "DefaultPackGuid", JapanesePack), progress, bgm, environment, shop, tutorial },
                "GameContextHolder", new MonoBehaviour[] { hud, itemPage, soulGlyphs }, "areaLayout", layout,
                "itemDictionary", Set(ScriptableObject.CreateInstance<ItemDictionary>(), "_Entries", Items()),
                "scenarioStateDefinition", ScriptableObject.CreateInstance<ScenarioStateDefinition>(), "shinenData", Shinens(),
                "waitingPanel", waiting, "_HUDManagerInstance", hud, "itemGet", itemGet,
                "_UIOperationManagerInstance", Add<UIOperationManager>(Node("UIOperation", t), "MonoColors",
                    new[] { Color.white, Color.white, Color.white, Color.gray }, "TintColors", new[] { Color.cyan }),
                "_EventScriptPlayer", eventPlayer);
            return main;
        }

        /// <summary>
        /// The body prefab: the entity on the layer enemies' attacks hit, touching triggers as the
        /// player, with its slash, double-jump effect, soul tip collector and lantern light.
        /// </summary>
        private static GameObject BuildBody(Transform holder)
        {
            var yokaze = Body<EntityYokaze>("Yokaze", holder);
            yokaze.tag = "Player";
            yokaze.layer = LayerMask.NameToLayer("Physical");
            Add<BoxCollider2D>(yokaze);
            var slash = Node("Slash", holder);
            Add<AttackUnit>(slash, "_Animator", Add<Animator>(slash));
            var collector = Node("SoulTipCollector", yokaze.transform);
            var reach = Add<CircleCollider2D>(collector);
            reach.isTrigger = true;
            reach.radius = 2f;
            Add<SoulTipCollector>(collector);
            Hidden("ItemLanternLight", yokaze.transform);
            Add<EntityYokaze>(yokaze, "DamageSoundSource", Add<AudioSource>(yokaze), "SlashEffects", new[] { slash },
                "doubleJumpEffect", Add<ParticleSystem>(Node("DoubleJumpEffect", yokaze.transform)), "SpeedForce", 10f, "JumpForce", 5f);
            return yokaze;
        }

        /// <summary>
        /// The items of the game, their names and descriptions in the language packs: screws that
        /// enemies drop and shops take, the teas that heal and the lantern.
        /// </summary>
        private static ItemDictionaryEntryList Items()
        {
            var entries = new ItemDictionaryEntryList();
            foreach (var (name, className, cap, usable) in new[]
                { ("Screw", "ItemStatic", 9999, false), ("GreenTea", "ItemGreenTea", 3, true), ("GreenTeaGyokuro", "ItemGreenTeaGyokuro", 1, true),
                    ("Lantern", "ItemLantern", 1, false) })
            {
                AssetRegistry.Register(name + "Icon", NewSprite());
                entries.Add(new ItemDictionaryEntry
                {
                    Name = name, ClassName = className, UseEntry = true, IsGroupable = true, MaxGroupingCount = cap,
                    IsUsable = usable, ShowUse = usable, DoConsume = usable, IsThrowable = usable, ShowThrow = usable,
                    DisplayName = new LocalizedString("Item/DisplayName/" + name, name),
                    Description = new LocalizedString("Item/Description/" + name, name), ItemIconReference = new AssetReferenceSprite(name + "Icon")
                });
            }
            return entries;
        }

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

        /// <summary>
        /// The shinen list: one category with one memory, whose event script (a line in the
        /// regular message window) is an addressable asset.
        /// </summary>
        private static ShinenData Shinens()
        {
            var script = ScriptableObject.CreateInstance<EventScriptAsset>();
            script.name = "Shinen01";
            script.Script.CommandList.Add(Set(new DialogShowMessageCommand(), "providerName", "JalneNixRegular",
                "settings", Set(new JalneNixRegularDialogShowMessageSettings(), "message", "……遠い日の記憶。")));
            script.Script.CommandList.Add(new DialogCloseCommand());
            AssetRegistry.Register("Shinen01", script);
            var shinen = new ShinenInfo
            {
                id = "S01", title = new LocalizedString("Shinen/S01", "はじまりの記憶"), location = new LocalizedString("Shinen/S01Place", "遺跡"),
                date = new ShinenDate { year = 2020, month = 5, day = 4 }, eventScript = new AssetReferenceEventScriptAsset("Shinen01")
            };
            return Set(ScriptableObject.CreateInstance<ShinenData>(), "categories", new[]
            {
                new ShinenCategoryInfo { id = "C01", title = new LocalizedString("Shinen/C01", "記憶"), shinens = new ShinenCategoryInfo.ShinenInfoList { shinen } }
            });
        }

        private static SkeuMenuItem Item(string name, SkeuMenuGroup group, Transform parent, string label)
        {
            var item = Add<SkeuMenuItem>(Node(name, parent), "hostMenuGroup", group);
            Add<Text>(Node("Label", item.transform)).text = label;
            return item;
        }

        /// <summary>
        /// A Skeu menu group that shows itself when entered.
        /// </summary>
        private static SkeuMenuGroup Group(string name, Transform parent, bool returnByCancel = true) =>
            Add<SkeuMenuGroup>(Node(name, parent), "showOnActivate", true, "returnByCancel", returnByCancel);

        private static SkeuMenuItem MenuItem(string name, SkeuMenuGroup group) =>
            Add<SkeuMenuItem>(Node(name, group.transform), "hostMenuGroup", group);

        private static RectTransform Ui(string name, Transform parent) => Node(name, parent).AddComponent<RectTransform>();

        public static Text Label(string name, Transform parent) => Add<Text>(Ui(name, parent).gameObject);

        private static Image Img(string name, Transform parent) => Add<Image>(Node(name, parent));

        public static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), Vector2.zero);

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
        /// A new GameObject under parent, stored inactive (a template, a panel or a cursor shown
        /// later).
        /// </summary>
        public static GameObject Hidden(string name, Transform parent = null)
        {
            var go = Node(name, parent);
            go.SetActive(false);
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
        /// A field's value by name (private ones and those of base classes too).
        /// </summary>
        public static TValue Get<TValue>(object target, string field) => (TValue)Field(target.GetType(), field).GetValue(target);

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
