/*
 * xUnit tests that build a small Skeu menu scene and drive it only by stepping frames and pressing
 * keys. The scene has an EventSystem, a Main group with three items, a Sub group with two items
 * and a SkeuManager. Each test then checks the active group, the focused and selected items, and
 * the Image alpha that the fade modules leave behind. Engine.Reset runs in the constructor and in
 * Dispose, so no objects or log messages carry over between tests. Build must run before any key
 * press, and each press steps enough frames for the fades to finish.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Skeu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J40: Skeu menus driven through the frame loop and the stand-in keyboard.
    /// </summary>
    public class SkeuTests : IDisposable
    {
        /// <summary>
        /// Build sets these fields, so they stay null in a test until Build has run.
        /// </summary>
        private SkeuManager manager;
        private SkeuMenuGroup main;
        private SkeuMenuGroup sub;
        private SkeuMenuItem[] mainItems;
        private SkeuMenuItem[] subItems;
        private GameObject subPanel;
        private Image subImage;

        public SkeuTests()
        {
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        /// <summary>
        /// A fade module and the Image it fades on owner: alpha 0 → 1 on Visibility=Show.
        /// </summary>
        private static FadeGraphic AddFade(GameObject owner, out Image image)
        {
            image = owner.AddComponent<Image>();
            // The alpha starts at 0.5, so an assert of exactly 1 or 0 shows that a fade ran to its
            // end rather than keeping its start value.
            image.color = new Color(1f, 1f, 1f, 0.5f);
            var fade = owner.AddComponent<FadeGraphic>();
            // TestUtil.Set assigns the serialized field "target" by name, so the fade drives this
            // Image.
            TestUtil.Set(fade, "target", image);
            return fade;
        }

        /// <summary>
        /// Builds a group with count child items named name plus index, so count 3 gives Main0 to
        /// Main2. Each item has its own fade and is bound to the group through HostMenuGroup.
        /// showOnActivate is set true here, and EnteringGroupNotYetShown_IsRefused turns it off to
        /// get a refused entry.
        /// </summary>
        private static SkeuMenuGroup AddGroup(string name, out SkeuMenuItem[] items, int count)
        {
            var go = new GameObject(name);
            var group = go.AddComponent<SkeuMenuGroup>();
            TestUtil.Set(group, "showOnActivate", true);
            items = new SkeuMenuItem[count];
            for (var i = 0; i < count; i++)
            {
                var itemObject = new GameObject(name + i);
                // The false argument keeps each item's local transform, and the items array
                // follows child order.
                itemObject.transform.SetParent(go.transform, false);
                var fade = AddFade(itemObject, out _);
                var item = itemObject.AddComponent<SkeuMenuItem>();
                item.HostMenuGroup = group;
                TestUtil.Set(item, "animations", new List<SkeuAnimationModule> { fade });
                items[i] = item;
            }

            return group;
        }

        /// <summary>
        /// Main (3 items, default group) and Sub (2 items, entered by submitting Main's second
        /// item), with an EventSystem and StandaloneInputModule, run until Main is shown.
        /// </summary>
        private void Build()
        {
            // StandaloneInputModule turns the arrow, Return and Escape keys into the move, submit
            // and cancel events that the menus react to.
            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            main = AddGroup("Main", out mainItems, 3);
            sub = AddGroup("Sub", out subItems, 2);

            // The sub group fades itself and switches its panel on by show and off by hide.
            var groupFade = AddFade(sub.gameObject, out subImage);
            subPanel = new GameObject("SubPanel");
            subPanel.transform.SetParent(sub.transform, false);
            var switcher = subPanel.AddComponent<SwitchActiveState>();
            // The group's modules run fade first, then the panel switcher, so Sub's Image alpha
            // and the SubPanel active state both follow show and hide.
            TestUtil.Set(sub, "animations", new SkeuAnimationModule[] { groupFade, switcher });

            // Submitting Main's second item is the only way the tests enter Sub through input.
            mainItems[1].OnSubmitObservable.Subscribe(new Observer(() => sub.EnterMenuGroup()));

            var managerObject = new GameObject("SkeuManager");
            manager = managerObject.AddComponent<SkeuManager>();
            // With Main as the default group, the manager activates Main on start and focuses its
            // first item.
            TestUtil.Set(manager, "defaultMenuGroup", main);

            // Sixty frames cover startup activation and Main's show fades before any assert.
            Engine.Step(60);
        }

        /// <summary>
        /// Thirty frames by default suit one navigation step. Tests pass 60 when a group is entered
        /// or left, and 1 when only the submit callbacks matter.
        /// </summary>
        private void Press(KeyCode key, int frames = 30)
        {
            StandInKeyboard.Press(key);
            Engine.Step(frames);
        }

        private sealed class Observer : IObserver<UniRx.Unit>
        {
            private readonly Action onNext;

            public Observer(Action onNext)
            {
                this.onNext = onNext;
            }

            public void OnNext(UniRx.Unit value) => onNext();
            /// <summary>
            /// Rethrowing makes any error from the observable fail the test instead of passing
            /// silently.
            /// </summary>
            public void OnError(Exception error) => throw error;
            public void OnCompleted()
            {
            }
        }

        private sealed class SubmitHandler : MonoBehaviour, ISkeuMenuItemEventHandler
        {
            public List<string> Log;

            /// <summary>
            /// Logs "handler" so the submit test can check that handlers run after the UnityEvent
            /// and the observable.
            /// </summary>
            public void OnItemSubmit() => Log.Add("handler");
        }

        [Fact]
        public void J40_EnterSubmenuBySubmit_CancelReturns_AnimationsReachEnds()
        {
            // An animatable group that neither shows nor hides itself applies its initial state.
            var statusPanel = new GameObject("StatusPanel");
            // This group has only a SwitchActiveState module, and after Build its panel is
            // inactive, so its initial hidden state was applied.
            TestUtil.Set(new GameObject("Status").AddComponent<SkeuAnimatableGroup>(), "animations",
                new SkeuAnimationModule[] { statusPanel.AddComponent<SwitchActiveState>() });
            Build();
            Assert.False(statusPanel.activeSelf);
            Assert.Same(main, manager.ActiveMenuGroup);
            Assert.Same(mainItems[0], manager.FocusedMenuItem);
            Assert.Same(mainItems[0].gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.False(subPanel.activeSelf);
            // An alpha of 1, up from 0.5, means the show fade on Main's last item has finished.
            Assert.Equal(1f, mainItems[2].GetComponent<Image>().color.a);

            Press(KeyCode.DownArrow);
            Assert.Same(mainItems[1], manager.FocusedMenuItem);
            Assert.Same(mainItems[1], main.SelectedMenuItem);

            Press(KeyCode.Return, 60);
            Assert.Same(sub, manager.ActiveMenuGroup);
            Assert.True(sub.IsActive);
            Assert.Same(subItems[0], manager.FocusedMenuItem);
            Assert.True(subPanel.activeSelf);
            Assert.Equal(1f, subImage.color.a);
            Assert.Equal(1f, subItems[1].GetComponent<Image>().color.a);
            // While Sub is active, Main's items are not interactable, so input reaches only Sub.
            Assert.False(mainItems[0].interactable);

            Press(KeyCode.Escape, 60);
            Assert.Same(main, manager.ActiveMenuGroup);
            // The saved selection of Main is focused again.
            Assert.Same(mainItems[1], manager.FocusedMenuItem);
            Assert.Same(mainItems[1].gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.False(subPanel.activeSelf);
            Assert.Equal(0f, subImage.color.a);
            Assert.Equal(0f, subItems[0].GetComponent<Image>().color.a);
            // Leaving Sub clears its selection, while Main keeps its own, which is why focus
            // returns to mainItems[1].
            Assert.Null(sub.SelectedMenuItem);
        }

        [Fact]
        public void Submit_OnFocusedItem_FiresInspectorEventObservableAndHandlersInOrder()
        {
            Build();
            var log = new List<string>();
            var item = mainItems[0];
            // Fetches the item's serialized onSubmit UnityEvent by field name, so a listener can
            // be added without the inspector.
            Host.GameScenes.Get<UnityEvent>(item, "onSubmit").AddListener(() => log.Add("event"));
            item.OnSubmitObservable.Subscribe(new Observer(() => log.Add("observable")));
            item.gameObject.AddComponent<SubmitHandler>().Log = log;

            // One frame is enough, because all three callbacks fire within the same submit.
            Press(KeyCode.Return, 1);

            Assert.Equal(new[] { "event", "observable", "handler" }, log);
            Assert.Same(main, manager.ActiveMenuGroup);
        }

        [Fact]
        public void MoveDown_SkipsNonInteractableItem()
        {
            Build();
            // With the middle item disabled, one down move from item 0 must land on item 2.
            mainItems[1].interactable = false;

            Press(KeyCode.DownArrow);

            Assert.Same(mainItems[2], manager.FocusedMenuItem);
            Assert.Same(mainItems[2], main.SelectedMenuItem);
        }

        [Fact]
        public void Submit_WhileLocked_IsIgnored()
        {
            Build();
            // The lock blocks submit but not navigation, so focus still moves while Sub stays
            // unentered.
            manager.LockOperation();

            Press(KeyCode.DownArrow);
            Press(KeyCode.Return, 60);

            // Navigation still moves focus, but submit does not enter the sub group.
            Assert.Same(mainItems[1], manager.FocusedMenuItem);
            Assert.Same(main, manager.ActiveMenuGroup);

            manager.UnlockOperation();
            Press(KeyCode.Return, 60);
            Assert.Same(sub, manager.ActiveMenuGroup);
        }

        [Fact]
        public void EnteringActiveGroupAgain_StacksIt_SoTwoCancelsLeaveNoGroup()
        {
            Build();
            // Entering the already active Main pushes it a second time. The first Escape pops back
            // to the same Main with focus on item 0, and the second leaves no active group and no
            // focus.
            manager.EnterMenuGroup(main);
            Engine.Step(60);
            Assert.Same(main, manager.ActiveMenuGroup);
            Assert.Same(mainItems[0], manager.FocusedMenuItem);

            Press(KeyCode.Escape, 60);
            Assert.Same(main, manager.ActiveMenuGroup);
            Assert.Same(mainItems[0], manager.FocusedMenuItem);

            Press(KeyCode.Escape, 60);
            Assert.Null(manager.ActiveMenuGroup);
            Assert.Null(manager.FocusedMenuItem);
        }

        [Fact]
        public void EnteringGroupNotYetShown_IsRefused()
        {
            Build();
            // This is set after Build, so Main works as usual, but when Return calls
            // sub.EnterMenuGroup the entry is refused and a message is logged.
            TestUtil.Set(sub, "showOnActivate", false);

            Press(KeyCode.DownArrow);
            Press(KeyCode.Return, 60);

            Assert.Same(main, manager.ActiveMenuGroup);
            Assert.Contains(Engine.LogMessages, m => m.Message.Contains("MenuGroup can't be activated now."));
            // Sub was never entered, so ReturnToParentAsync throws as soon as it is called.
            Assert.Throws<InvalidOperationException>(() => sub.ReturnToParentAsync());
        }

        [Fact]
        public void DestroyingSelectedItem_SelectsTheNextOne()
        {
            Build();
            Press(KeyCode.DownArrow);
            Assert.Same(mainItems[1], main.SelectedMenuItem);

            // Unity's Destroy is deferred to the end of the frame, so two steps are needed before
            // the group picks the next item and removes the destroyed one from MenuItem.
            UnityEngine.Object.Destroy(mainItems[1].gameObject);
            Engine.Step(2);

            Assert.Same(mainItems[2], main.SelectedMenuItem);
            Assert.DoesNotContain(mainItems[1], main.MenuItem);
        }
    }
}
