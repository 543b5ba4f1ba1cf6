/*
 * Builds the scene's event playback in code. The Ixrolor player, its dialog module and every
 * provider go on an EventScriptPlayer child of main, while the old EventScriptPlayer goes on main
 * itself. The old player is wired through its environment to a small window, a four-choice menu, a
 * fade and a speaker dictionary. The letterbox made first is handed both to the JalneNix module
 * and to that environment, so both players drive the same bar. The menu item template is made
 * under holder, outside the live tree.
 */
using Ixrolor.Dialog;
using JalneNix;
using JalneNix.Ixrolor;
using JalneNix.UI;
using JalneNix.UI.UIOperation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Old = JalneNix.EventSystem;

namespace Host
{
    public static partial class GameScenes
    {
        /// <summary>
        /// Both event players and what they show, acted with X (accel) and C (skip): the Ixrolor
        /// player with its dialog module (the regular message and menu windows, cut subtitles and
        /// plain text, a screen fade) and its JalneNix module; the old player on main with its
        /// small window, choice menu, fade and speakers. One letterbox serves both. Returns the
        /// old player.
        /// </summary>
        private static Old.EventScriptPlayer BuildEventPlayers(GameObject main, Transform holder)
        {
            // Everything for the Ixrolor side hangs under this child, so main keeps only the old
            // player component.
            var root = Node("EventScriptPlayer", main.transform).transform;
            Add<JalneNixEventScriptPlayer>(root.gameObject);
            var bar = Img("LetterboxBar", root);
            bar.gameObject.AddComponent<RectTransform>();
            // The one bar is the letterbox's only entry in Bars, with a DefaultHeight of 100.
            var letterbox = Add<Old.Letterbox>(Node("Letterbox", root), "Bars", new[] { bar.gameObject }, "DefaultHeight", 100f);
            Add<JalneNixModule>(root.gameObject, "letterBox", letterbox);
            var module = Add<DialogModule>(root.gameObject, "defaultProviderName", "JalneNixRegular");
            // The fade read back from the module's 'fade' field is given the DialogFade image as
            // its target, so this line must follow the module's Add.
            Set(Get<DialogFade>(module, "fade"), "target", Img("DialogFade", root));

            // Each cursor or icon is stored hidden: its window shows it once a message is complete.
            var window = Node("SmallMessageWindow", root);
            var message = Label("Message", window.transform);
            // The message label also carries the TextEffectHost and its circle, shake and flip
            // settings, so the effects sit on the text they act on.
            var messageWindow = Add<SmallMessageWindow>(window, "accelAction", KeyAction("x"), "skipAction", KeyAction("c"),
                "messageWindow", Add<Image>(window), "messageText", message,
                "speakerNameText", Label("Speaker", window.transform), "faceImage", Img("Face", window.transform),
                "scrollSoundSource", Add<AudioSource>(window), "cursor", Hidden("Cursor", window.transform),
                "textEffect", Add<TextEffectHost>(message.gameObject, "effects", new TextEffectSettings[] { Add<TextEffectCircleSettings>(message.gameObject),
                    Add<TextEffectShakeSettings>(message.gameObject), Add<TextEffectFlipSettings>(message.gameObject) }));
            // The item is made under holder rather than root and then passed to SmallMenu as its
            // menuItemPrefab.
            var item = Node("MenuItem", holder);
            Add<UICommandMenuItem>(item, "autoFindParentMenuGroupIfNeeded", true, "labelText", Label("Label", item.transform));
            var menu = Add<UICommandMenuGroup>(Node("SmallMenu", root), "menuItemPrefab", item, "showOnActivate", true);
            // The regular provider sits on the message window's node and pairs that window with
            // the menu window on SmallMenu's node.
            Add<JalneNixRegularDialogProvider>(window, "messageWindow", messageWindow,
                "menuWindow", Add<SmallMenuWindow>(menu.gameObject, "commandMenuGroup", menu));
            var subtitle = Label("Subtitle", root);
            // The subtitle and plain-text providers each sit on their own label and get their own
            // X and C actions from KeyAction.
            Add<CutSubtitlesDialogProvider>(subtitle.gameObject, "subtitle", subtitle, "scrollIcon",
                Hidden("Icon", subtitle.transform), "accelAction", KeyAction("x"), "skipAction", KeyAction("c"));
            var simple = Label("SimpleText", root);
            Add<SimpleTextDialogProvider>(simple.gameObject, "label", simple, "scrollIcon",
                Hidden("Icon", simple.transform), "accelAction", KeyAction("x"), "skipAction", KeyAction("c"));

            // This component goes on main, not root; its EventPlayingEnvironment receives the old
            // window, letterbox, fade and speakers below.
            var player = Add<Old.EventScriptPlayer>(main);
            var smallWindow = Node("SmallWindow", root);
            var choices = Add<ProgrammableMenuGroup>(Node("Choices", smallWindow.transform), "AutoSelectDefaultNode", true);
            Set(choices, "_ChildMenuNodes", new DynamicMenuItem[] { Choice("Choice0", choices.transform), Choice("Choice1", choices.transform),
                Choice("Choice2", choices.transform), Choice("Choice3", choices.transform) });
            // The choice group starts inactive and is passed to the small-window player as its
            // Switch.
            choices.gameObject.SetActive(false);
            var fade = Img("OldFade", root);
            // The small-window player scrolls at a DefaultSpeed of 30 and holds a reference back
            // to the old player; the speaker dictionary is an in-memory instance, not an asset.
            Set(player.EventPlayingEnvironment, "_SmallWindowDialoguePlayer", Add<Old.SmallWindowDialoguePlayer>(smallWindow,
                    "Window", Node("Frame", smallWindow.transform), "MessageText", Label("OldMessage", smallWindow.transform), "DefaultSpeed", 30f,
                    "NextCursor", Hidden("OldCursor", smallWindow.transform), "Switch", choices, "SpeakerName", Label("OldSpeaker", smallWindow.transform),
                    "SpeakerFace", Img("OldFace", smallWindow.transform), "ScrollSoundSource", Add<AudioSource>(smallWindow), "EventScriptPlayer", player),
                "_Letterbox", letterbox, "_Fade", Add<Old.Fade>(fade.gameObject, "Target", new Graphic[] { fade }),
                "SpeakerInfoDictionary", ScriptableObject.CreateInstance<Old.SpeakerInfoDictionary>());
            return player;
        }

        /// <summary>
        /// Each call builds a new action from one keyboard path, e.g. 'x' gives
        /// '&lt;Keyboard&gt;/x', so no two windows share an action even for the same key.
        /// </summary>
        private static InputActionReference KeyAction(string key) => InputActionReference.Create(new InputAction(binding: "<Keyboard>/" + key));

        /// <summary>
        /// A legacy menu button with its caption.
        /// </summary>
        private static DynamicMenuItemButton Choice(string name, Transform parent)
        {
            // EventTrigger and Button are added before the DynamicMenuItemButton, whose Caption is
            // a label under the same node.
            var go = Node(name, parent);
            go.AddComponent<EventTrigger>();
            go.AddComponent<Button>();
            return Add<DynamicMenuItemButton>(go, "Caption", Label("Caption", go.transform));
        }
    }
}
